// Stand-in for Unity's UI Toolkit: documents built from UXML, elements, fields, buttons and the list view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public enum FlexDirection { Row }

    public enum Align { Center }

    public enum PickingMode { Position }

    public enum SelectionType { Single }

    public class Style
    {
        public DisplayStyle display;
        public FlexDirection flexDirection;
        public Align alignItems;
        public float flexGrow, width;
        public TextAnchor unityTextAlign;
    }

    public class VisualElement
    {
        private readonly List<VisualElement> children = new List<VisualElement>();
        private bool enabledSelf = true;

        public string name;
        public PickingMode pickingMode;
        public bool focusable;

        public Style style { get; } = new Style();

        public VisualElement parent { get; private set; }

        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        public IEnumerable<VisualElement> Children() => children;

        public void Add(VisualElement child)
        {
            child.parent = this;
            children.Add(child);
        }

        internal void Clear() => children.Clear();

        public void SetEnabled(bool value) => enabledSelf = value;

        public void BringToFront()
        {
            parent?.children.Remove(this);
            parent?.children.Add(this);
        }

        /// <summary>
        /// Focus does nothing in this stub, while Unity moves keyboard focus to the element.
        /// </summary>
        public void Focus() { }

        public T Q<T>(string name = null) where T : VisualElement =>
            this is T self && (name == null || this.name == name)
                ? self
                : children.Select(c => c.Q<T>(name)).FirstOrDefault(e => e != null);
    }

    public class TextElement : VisualElement
    {
        public string text;
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        public event Action clicked;

        // A disabled button does not click.
        public void Click()
        {
            if (enabledInHierarchy) clicked?.Invoke();
        }
    }

    public class ChangeEvent<T>
    {
        /// <summary>
        /// Only the new value is carried; Unity's ChangeEvent also gives previousValue.
        /// </summary>
        public T newValue;
    }

    public class BaseField<T> : VisualElement
    {
        private T current;
        internal Action<ChangeEvent<T>> changed;

        public T value
        {
            get => current;
            set
            {
                if (Equals(current, value)) return;
                current = value;
                changed?.Invoke(new ChangeEvent<T> { newValue = value });
            }
        }

        public void SetValueWithoutNotify(T newValue) => current = newValue;
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this BaseField<T> field, Action<ChangeEvent<T>> callback)
        {
            field.changed += callback;
            return true;
        }
    }

    public class TextField : BaseField<string> { }

    public class Slider : BaseField<float>
    {
        public float lowValue, highValue;
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices = new List<string>();

        public int index
        {
            get => choices.IndexOf(value);
            set => this.value = choices[value];
        }
    }

    public class ListView : VisualElement
    {
        private int selected = -1;

        public IList itemsSource;
        public Func<VisualElement> makeItem;
        public Action<VisualElement, int> bindItem;
        public SelectionType selectionType;
        public float fixedItemHeight;

        public event Action<IEnumerable<object>> selectionChanged;

        public int selectedIndex
        {
            get => selected;
            set
            {
                if (value == selected) return;
                selected = value;
                selectionChanged?.Invoke(value >= 0 && value < itemsSource.Count ? new[] { itemsSource[value] } : new object[0]);
            }
        }

        public void ClearSelection() => selectedIndex = -1;

        // One row a source item, made and bound anew; the selection is kept.
        public void Rebuild()
        {
            Clear();
            for (int i = 0; i < itemsSource.Count; i++)
            {
                var row = makeItem();
                bindItem(row, i);
                Add(row);
            }
        }
    }

    public class VisualTreeAsset
    {
        private readonly string path;

        public VisualTreeAsset(string uxmlPath) => path = uxmlPath;

        public VisualElement CloneTree() => Build(XDocument.Load(path).Root);

        private static VisualElement Build(XElement x)
        {
            VisualElement e = x.Name.LocalName switch
            {
                "Button" => new Button(),
                "Label" => new Label(),
                "TextField" => new TextField(),
                "DropdownField" => new DropdownField(),
                "Slider" => new Slider(),
                "ListView" => new ListView(),
                _ => new VisualElement()
            };
            // Only the name and text attributes are read, so other UXML attributes such as style,
            // class or a slider's range, which Unity applies, are dropped, and any tag not listed
            // becomes a plain VisualElement.
            e.name = (string)x.Attribute("name");
            if (e is TextElement t) t.text = (string)x.Attribute("text");
            foreach (var child in x.Elements()) e.Add(Build(child));
            return e;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualElement root;

        public VisualTreeAsset visualTreeAsset;
        public float sortingOrder;

        public VisualElement rootVisualElement => root ??= visualTreeAsset?.CloneTree();
    }
}
