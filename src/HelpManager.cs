/*
 * Shows and hides a help panel, which starts hidden in Awake. The open and close buttons show and
 * hide it, and the H key toggles it unless a FileBrowser dialog is open. The button listeners
 * added in Start are removed again in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleFileBrowser;

public class HelpManager : MonoBehaviour
{
    [Header("UI References")]
    public Button openButton;
    public GameObject panel;
    public Button closeButton;

    void Awake()
    {
        if (panel != null) panel.SetActive(false);
    }

    void Start()
    {
        if (openButton != null)
            openButton.onClick.AddListener(ShowPanel);

        if (closeButton != null)
            closeButton.onClick.AddListener(HidePanel);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.H) && panel != null && !FileBrowser.IsOpen)
        {
            TogglePanel();
        }
    }

    public void ShowPanel()
    {
        panel?.SetActive(true);
    }

    public void HidePanel()
    {
        panel?.SetActive(false);
    }

    private void TogglePanel()
    {
        // Only Update calls this, and Update has already checked that panel is assigned.
        panel.SetActive(!panel.activeSelf);
    }

    void OnDestroy()
    {
        if (openButton != null)
            openButton.onClick.RemoveListener(ShowPanel);

        if (closeButton != null)
            closeButton.onClick.RemoveListener(HidePanel);
    }
}
