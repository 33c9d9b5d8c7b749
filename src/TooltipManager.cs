/*
 * Runs one shared tooltip. The first instance becomes Instance and creates a hidden tooltip from
 * the prefab under the canvas. Show restarts a delayed coroutine that sets the text, sizes the box
 * around it and chooses which side of the cursor it opens on. Hide cancels any pending show and
 * hides the tooltip. While the tooltip is visible, Update keeps it at the cursor plus offset.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class TooltipManager : MonoBehaviour
{
    public static TooltipManager Instance { get; private set; }

    public GameObject  tooltipPrefab;
    public Canvas      parentCanvas;
    public float       showDelay = 0.01f;

    public Vector2 offset = new Vector2(10f, 10f);
    public bool autoFlip = true;

    private GameObject _tooltip;
    private TextMeshProUGUI _text;
    private RectTransform   _rect;
    private Coroutine       _showRoutine;

    void Awake()
    {
        if (Instance != null)
        {
            // A duplicate destroys its object and stops, so it creates no tooltip of its own; it is
            // disabled so that no Update runs on it before the destroy takes effect.
            Destroy(gameObject);
            enabled = false;
            return;
        }
        else
        {
            Instance = this;
        }
        _tooltip = Instantiate(tooltipPrefab, parentCanvas.transform);
        _rect    = _tooltip.GetComponent<RectTransform>();
        _text    = _tooltip.GetComponentInChildren<TextMeshProUGUI>();
        _tooltip.SetActive(false);
    }

    void Update()
    {
        if (_tooltip.activeSelf)
        {
            // ShowDelayed sets the sign of offset.x, which places the tooltip to the right or left
            // of the cursor.
            Vector3 mousePos = Input.mousePosition + new Vector3(offset.x, offset.y, 0);
            _rect.position = mousePos;
        }
    }

    public void Show(string message)
    {
        // Stopping the earlier routine means only the latest message ever appears.
        if (_showRoutine != null) StopCoroutine(_showRoutine);
        _showRoutine = StartCoroutine(ShowDelayed(message));
    }

    public void Hide()
    {
        if (_showRoutine != null) StopCoroutine(_showRoutine);
        _tooltip.SetActive(false);
    }

    private IEnumerator ShowDelayed(string message)
    {
        yield return new WaitForSeconds(showDelay);

        _text.text = message;
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rect);

        // The factors pad the box, so text of preferred size 100 by 20 gets a box of 130 by 28.
        float width = _text.preferredWidth * 1.3f;
        float height = _text.preferredHeight * 1.4f;

        _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

        if (autoFlip)
        {
            // 마우스가 화면 중앙보다 우측에 있으면 → 툴팁을 커서 좌측으로 이동시키고 pivot을 오른쪽으로 설정
            if (Input.mousePosition.x < Screen.width * 0.5f)
            {
                // In the left half, the pivot at the top-left makes the box extend right and down
                // from the cursor.
                offset.x = Mathf.Abs(offset.x);
                _rect.pivot = new Vector2(0f, 1f);
            }
            else
            {
                offset.x = -Mathf.Abs(offset.x);
                _rect.pivot = new Vector2(1f, 1f);
            }
        }

        _tooltip.SetActive(true);
    }
}
