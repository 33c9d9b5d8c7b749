// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems), TextMeshPro's
// TMPro controls and Simple File Browser's dialog. Nothing is drawn: controls keep their values and fire
// their events; the player loop's commands play the part of the mouse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        internal static GameObject hovered, selected;
        public static EventSystem current { get; private set; }
        void OnEnable() => current = this;
        public bool IsPointerOverGameObject() => hovered != null;
        // A click selects the control it lands on, or nothing.
        public GameObject currentSelectedGameObject => selected;
    }

    public class PointerEventData { public PointerEventData(EventSystem eventSystem) { } }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        internal override string Describe() => $"color={color}";
    }
    public class Image : Graphic { }
    public class RawImage : Graphic
    {
        public Texture texture;
        internal override string Describe() => $"{base.Describe()} texture={texture}";
    }

    public class Selectable : MonoBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        internal override string Describe() => "";
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float current, min, max = 1f;
        bool whole;
        public float minValue { get => min; set { min = value; Set(current); } }
        public float maxValue { get => max; set { max = value; Set(current); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current); } }
        public float value { get => current; set => Set(value); }
        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
        internal override string Describe() => $"value={Player.Format(current)} range={Player.Format(min)}..{Player.Format(max)}{(whole ? " whole" : "")}";
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
        internal override string Describe() => $"isOn={on}";
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1f;
        internal override string Describe() => $"verticalNormalizedPosition={Player.Format(verticalNormalizedPosition)}";
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
        internal override string Describe() => "";
    }

    // Text sizes are worked out when read, so there is no layout to rebuild.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 14f;
        string[] Lines => (text ?? "").Split('\n');
        public float preferredWidth => Lines.Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => text == "" ? 0f : Lines.Length * fontSize * 1.2f;
        internal override string Describe() => $"text=\"{text?.Replace("\n", "\\n")}\" {base.Describe()}";
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        int current;
        public int value
        {
            get => current;
            set
            {
                if (value == current || options.Count == 0) return;
                current = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(current);
            }
        }
        // The caption follows a changed value by itself; after the options change it waits for this call.
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[current].text : "";
        }
        internal override string Describe() =>
            $"value={current} options=[{string.Join(", ", options.Select((o, i) => i == current ? $"*{o.text}" : o.text))}]";
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
        // Typing goes to the field a click selected, until the edit ends or another click lands.
        public bool isFocused => EventSystem.selected == gameObject;
        internal override string Describe() => $"text=\"{text}\"";
    }
}

namespace SimpleFileBrowser
{
    // The dialog keeps its callbacks and stays open until the player loop's `pick` or `cancel` answers it.
    public class FileBrowser
    {
        public enum PickMode { Files, Folders, FilesAndFolders }
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;
            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }
        }

        static Filter[] filters = Array.Empty<Filter>();
        static OnSuccess success;
        static OnCancel cancel;
        static bool loading;
        public static bool IsOpen { get; private set; }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) => FileBrowser.filters = filters;

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
            => Open(onSuccess, onCancel, true);

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Save", string saveButtonText = "Save")
            => Open(onSuccess, onCancel, false);

        static bool Open(OnSuccess onSuccess, OnCancel onCancel, bool load)
        {
            if (IsOpen) return false;
            (success, cancel, loading, IsOpen) = (onSuccess, onCancel, load, true);
            return true;
        }

        // Answers the open dialog with a file; returns why it was refused, or null.
        public static string Pick(string file)
        {
            if (!IsOpen) return "no file dialog is open";
            string path = Path.GetFullPath(file);
            if (loading && !File.Exists(path)) return $"no such file: {path}";
            if (loading && filters.Length > 0 && !filters.Any(f => f.extensions.Any(e => path.EndsWith(e, StringComparison.OrdinalIgnoreCase))))
                return $"the filter {string.Join(", ", filters.Select(f => f.name))} does not show {Path.GetFileName(path)}";
            IsOpen = false;
            success?.Invoke(new[] { path });
            return null;
        }

        public static string Cancel()
        {
            if (!IsOpen) return "no file dialog is open";
            IsOpen = false;
            cancel?.Invoke();
            return null;
        }
    }
}
