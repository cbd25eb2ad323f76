// Part of the replacement for the MLEM.Ui library, written from the game's calls: a named top-level element of a UiSystem.
using MLEM.Misc;
using MLEM.Ui.Elements;

namespace MLEM.Ui;

/// <summary>A top-level element added to a <see cref="UiSystem"/> under a name, with its own selection.
/// Higher <see cref="Priority"/> is drawn on top and gets the mouse first.</summary>
public class RootElement : GenericDataHolder {

    private int priority;

    public string Name { get; }
    public Element Element { get; }
    public UiSystem System { get; }
    public Element SelectedElement { get; private set; }
    /// <summary>Lets the root become <see cref="UiControls.ActiveRoot"/> even when it holds nothing selectable.</summary>
    public bool CanBeActive { get; set; }
    public Action<RootElement> OnAddedToUi;
    public Action<RootElement> OnRemovedFromUi;

    public int Priority {
        get => this.priority;
        set {
            this.priority = value;
            this.System.SortRoots();
        }
    }

    /// <summary>True when the element or any visible descendant can be selected.</summary>
    public bool CanSelectContent => HasSelectable(this.Element);

    public RootElement(string name, Element element, UiSystem system) {
        this.Name = name;
        this.Element = element;
        this.System = system;
    }

    /// <summary>Selects the element (null clears the selection), firing OnDeselected/OnSelected.</summary>
    public void SelectElement(Element element, bool? autoNav = null) {
        if (element != null && element.Root != this)
            element = null;
        if (autoNav != null)
            this.System.Controls.IsAutoNavMode = autoNav.Value;
        if (this.SelectedElement == element)
            return;
        var old = this.SelectedElement;
        this.SelectedElement = element;
        old?.OnDeselected?.Invoke(old);
        element?.OnSelected?.Invoke(element);
    }

    private static bool HasSelectable(Element element) {
        return !element.IsHidden && (element.CanBeSelected || element.Children.Any(HasSelectable));
    }

}
