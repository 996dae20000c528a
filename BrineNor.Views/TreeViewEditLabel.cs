/*
 * The label stacks a TextBlock and a TextBox in one Grid cell, both bound to Text, and IsEditing
 * only switches the TextBox between Visible and Hidden. Showing the TextBox makes it take focus,
 * select all and remember its text for Escape. Loaded finds the enclosing TreeView and
 * TreeViewItem and subscribes to their key, mouse and selection events, and Unloaded removes the
 * same handlers. Unloaded therefore relies on a successful Loaded having set both fields. Every
 * label in a tree subscribes to the same TreeView, so a selection change or a left press on the
 * tree ends editing in all of them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BrineNor.Views;

/// <summary>
/// Tree item label that swaps to a text box for renaming in place. F2 or a click on the selected item
/// starts editing; Enter or losing focus keeps the text, and Escape restores it. It must sit inside a
/// TreeViewItem within a TreeView, or Loaded throws.
/// </summary>
public class TreeViewEditLabel : ContentControl
{
    /// <summary>
    /// Two-way by default, so a bound source also receives the false that Enter, Escape, focus loss
    /// or tree events set.
    /// </summary>
    public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
        nameof(IsEditing),
        typeof(bool),
        typeof(TreeViewEditLabel),
        new FrameworkPropertyMetadata(OnIsEditingPropertyChanged) { BindsTwoWayByDefault = true });

    /// <summary>
    /// Two-way by default; the inner TextBox writes typed text back to this property through its
    /// own binding.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(TreeViewEditLabel),
        new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });

    private readonly TextBox textBox;

    /// <summary>
    /// Text of the TextBox at the moment it became visible; Escape writes it back.
    /// </summary>
    private string? cancelText;
    /// <summary>
    /// True when the current left press is selecting the item, so the matching button-up does not
    /// also start editing.
    /// </summary>
    private bool isMouseLeftButtonSelection;

    private TreeView? treeView;
    private TreeViewItem? treeViewItem;

    public TreeViewEditLabel()
    {
        this.textBox = new TextBox();
        this.textBox.SetBinding(TextBox.TextProperty, new Binding
        {
            Source = this,
            Path = new PropertyPath("Text")
        });

        this.textBox.IsVisibleChanged += this.TextBoxIsVisibleChanged;
        this.textBox.KeyDown += this.TextBoxKeyDown;
        this.textBox.LostFocus += this.TextBoxLostFocus;
        // Hidden rather than Collapsed, so the TextBox still takes part in layout and the label
        // keeps its size when editing starts.
        this.textBox.Visibility = Visibility.Hidden;

        var textBlock = new TextBlock();
        textBlock.SetBinding(TextBlock.TextProperty, new Binding
        {
            Source = this,
            Path = new PropertyPath("Text")
        });
        textBlock.Margin = new Thickness(3, 1, 3, 1);

        var grid = new Grid();
        grid.Children.Add(textBlock);
        // Added after the TextBlock, so when visible it draws over it in the same cell.
        grid.Children.Add(this.textBox);

        this.Content = grid;

        this.Loaded += this.TreeViewEditLabelLoaded;
        this.Unloaded += this.TreeViewEditLabelUnloaded;
    }

    public bool IsEditing
    {
        get => (bool)this.GetValue(IsEditingProperty);

        set => this.SetValue(IsEditingProperty, value);
    }

    public string? Text
    {
        get => (string?)this.GetValue(TextProperty);

        set => this.SetValue(TextProperty, value);
    }

    protected virtual void OnIsEditingPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // Becoming visible raises TextBoxIsVisibleChanged, which focuses the box and records the
        // cancel text.
        this.textBox.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Hidden;
    }

    private static void OnIsEditingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TreeViewEditLabel)d).OnIsEditingPropertyChanged(e);
    }

    private void TextBoxIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // IsVisible is false on hiding, so ending an edit does nothing here.
        if (this.textBox.IsVisible)
        {
            this.textBox.Focus();
            this.textBox.SelectAll();
            // Recorded after SelectAll, so this is the text as editing began.
            this.cancelText = this.textBox.Text;
        }
    }

    [SuppressMessage(
        "Microsoft.Usage",
        "CA1806:DoNotIgnoreMethodResults",
        Justification = "Key is sent to the textbox.")]
    private void TextBoxKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Enter only hides the box; the typed text stays.
            case Key.Enter:
                this.IsEditing = false;
                break;
            case Key.Escape:
                // The saved text is put back before hiding, so Text ends as it was when editing
                // started.
                this.textBox.Text = this.cancelText;
                this.IsEditing = false;
                break;
        }
    }

    private void TextBoxLostFocus(object sender, RoutedEventArgs e)
    {
        // Moving focus elsewhere ends editing and keeps the typed text, as Enter does.
        this.IsEditing = false;
    }

    private void TreeViewEditLabelLoaded(object sender, RoutedEventArgs e)
    {
        this.treeView = this.FindParent<TreeView>();
        this.treeViewItem = this.FindParent<TreeViewItem>();

        // Both an enclosing TreeView and TreeViewItem are required; without either the handlers
        // below could not be attached.
        if (this.treeView == null || this.treeViewItem == null)
        {
            throw new InvalidOperationException("This control must be " +
                                                    "placed inside a tree view item.");
        }

        // Handlers are added on each Loaded and removed on each Unloaded, so load and unload pairs
        // do not stack them.
        this.treeView.KeyDown += this.TreeViewKeyDown;
        this.treeView.MouseLeftButtonDown += this.TreeViewMouseLeftButtonDown;
        this.treeView.SelectedItemChanged += this.TreeViewSelectedItemChanged;

        this.treeViewItem.MouseLeftButtonUp += this.TreeViewItemMouseLeftButtonUp;
        this.treeViewItem.PreviewMouseLeftButtonDown += this.TreeViewItemPreviewMouseLeftButtonDown;
    }

    private void TreeViewEditLabelUnloaded(object sender, RoutedEventArgs e)
    {
        this.treeView!.KeyDown -= this.TreeViewKeyDown;
        this.treeView!.MouseLeftButtonDown -= this.TreeViewMouseLeftButtonDown;
        this.treeView!.SelectedItemChanged -= this.TreeViewSelectedItemChanged;

        this.treeViewItem!.MouseLeftButtonUp -= this.TreeViewItemMouseLeftButtonUp;
        this.treeViewItem!.PreviewMouseLeftButtonDown -= this.TreeViewItemPreviewMouseLeftButtonDown;
    }

    private void TreeViewItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // A click on the item that was already selected starts editing, as F2 does.
        if (!this.isMouseLeftButtonSelection && this.treeViewItem!.IsSelected)
        {
            this.IsEditing = true;
        }
    }

    private void TreeViewItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The preview runs before the press changes selection, so IsSelected here says whether the
        // item was already selected. First click on an unselected item sets true and the button-up
        // does nothing; a second click sets false and the button-up starts editing.
        this.isMouseLeftButtonSelection = !this.treeViewItem!.IsSelected;
    }

    private void TreeViewKeyDown(object sender, KeyEventArgs e)
    {
        // Each label in the tree gets this key event; only the one whose item is selected starts
        // editing.
        if (this.treeViewItem!.IsSelected && e.Key == Key.F2)
        {
            this.IsEditing = true;
        }
    }

    private void TreeViewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A left press that reaches the tree ends editing in every label subscribed to it.
        this.IsEditing = false;
    }

    private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        this.IsEditing = false;
    }
}
