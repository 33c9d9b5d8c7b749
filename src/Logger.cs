/*
 * Keeps two scrolling text logs, left and right, inside a panel that the L key toggles while no
 * FileBrowser dialog is open. The first instance becomes Instance. While it is enabled, every
 * Unity log message goes to the right log with its type in brackets. Add appends a line to one log
 * or both: it rejoins the queued lines into the text, resizes the scroll content to the text's
 * preferred height and scrolls to the bottom. Clear and ClearAll empty the logs the same way,
 * without scrolling.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using SimpleFileBrowser;

public class Logger : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject panel;

    [SerializeField] private TMP_Text logTextLeft;
    [SerializeField] private ScrollRect logScrollRectLeft;
    [SerializeField] private RectTransform logContentLeft;

    [SerializeField] private TMP_Text logTextRight;
    [SerializeField] private ScrollRect logScrollRectRight;
    [SerializeField] private RectTransform logContentRight;

    [Header("Settings")]
    [SerializeField] private int maxLogLines = 200;

    public static Logger Instance { get; private set; }

    private readonly Queue<string> _linesLeft = new Queue<string>();
    private readonly Queue<string> _linesRight = new Queue<string>();

    public enum LoggerType
    {
        Left,
        Right
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only this component and leaves its GameObject in place; the
            // earlier component stays as Instance.
            Destroy(this);
            return;
        }
        Instance = this;
    }

    private void OnEnable()
    {
        Application.logMessageReceived += HandleUnityLog;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= HandleUnityLog;
    }

    void HandleUnityLog(string condition, string stackTrace, LogType type)
    {
        if (null != Instance)
        {
            Instance.Add(LoggerType.Right, $"[{type}] {condition}");
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            if (!FileBrowser.IsOpen)
            {
                TogglePanel(panel);
            }
        }
    }

    public void Add(LoggerType type, string message, bool both = false)
    {
        // The bools are combined with |, so Left with both false writes only the left log, and
        // Right with both true writes both logs.
        if (type == LoggerType.Left | both)
        {
            AppendMessage(_linesLeft, logTextLeft, logContentLeft, logScrollRectLeft, message);
        }
        if (type == LoggerType.Right | both)
        {
            AppendMessage(_linesRight, logTextRight, logContentRight, logScrollRectRight, message);
        }
    }
    
    public void Clear(LoggerType type)
    {
        if (type == LoggerType.Left)
        {
            ClearPanel(_linesLeft, logTextLeft, logContentLeft);
        }
        else
        {
            ClearPanel(_linesRight, logTextRight, logContentRight);
        }
    }

    public void ClearAll()
    {
        ClearPanel(_linesLeft, logTextLeft, logContentLeft);
        ClearPanel(_linesRight, logTextRight, logContentRight);
    }

    public void TogglePanel(GameObject targetPanel)
    {
        targetPanel.SetActive(!targetPanel.activeSelf);
    }

    private void AppendMessage(
        Queue<string> lines,
        TMP_Text logText,
        RectTransform logContent,
        ScrollRect scrollRect,
        string message
    ) {
        lines.Enqueue(message);
        // Each call adds exactly one line, so dropping one is enough; with maxLogLines 200, the
        // 201st message pushes out the oldest.
        if (lines.Count > maxLogLines) lines.Dequeue();
        logText.text = string.Join("\n", lines);
        ResizeContent(logContent, logText);
        // Layout is flushed before scrolling so the new content height is used; a normalized
        // position of 0 is the bottom.
        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 0f;
    }

    private void ClearPanel(
        Queue<string> lines,
        TMP_Text logText,
        RectTransform logContent
    )
    {
        lines.Clear();
        logText.text = string.Empty;
        ResizeContent(logContent, logText);
    }

    private void ResizeContent(RectTransform content, TMP_Text text)
    {
        // The text's layout is rebuilt first so that preferredHeight matches the new text; only
        // the content height changes.
        LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);
        float preferredHeight = text.preferredHeight;
        content.sizeDelta = new Vector2(content.sizeDelta.x, preferredHeight);
    }
}
