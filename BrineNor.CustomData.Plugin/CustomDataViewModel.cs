using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BrineNor.Data;
using BrineNor.ViewModels;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// The container custom data view model.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Pending clean up.")]
    public class CustomDataViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// The custom attribute container.
        /// </summary>
        private readonly ICustomAttributeContainer attributeContainer;
        
        /// <summary>
        /// The edit item.
        /// </summary>
        private AttributeValuePairViewModel editItem;
        
        /// <summary>
        /// Whether the attribute values are in edit mode. 
        /// </summary>
        private bool isEditing;

        /// <summary>
        /// A list of attribute-value pairs.
        /// </summary>
        private ObservableCollection<AttributeValuePairViewModel> values;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDataViewModel"/> class.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <param name="attributeContainer">The custom attribute container.</param>
        public CustomDataViewModel(IViewModelContext context, ICustomAttributeContainer attributeContainer)
            : base(context, false)
        {
            // Base is called with false before this check runs.
            if (attributeContainer == null)
            {
                throw new ArgumentNullException("attributeContainer");
            }

            this.attributeContainer = attributeContainer;
        }

        /// <summary>
        /// Gets or sets whether the attribute values are being edited.
        /// </summary>
		public bool IsEditing
		{
            get
            {
                return this.isEditing;
            }
            
            set
            {
                this.isEditing = value;
                this.OnPropertyChanged("IsEditing");
                // Turning editing on appends a blank row for new input; turning it off saves the
                // changes and drops blank rows.
                if (this.isEditing)
                {
                    this.BeginEdit();
                }
                else
                {
				    this.EndEdit();
                }
            }
		}

        /// <summary>
        /// Gets the collection of custom attribute-value pairs.
        /// </summary>
        public ObservableCollection<AttributeValuePairViewModel> Values
		{
            get
			{
                // Built lazily from the node's predicate-object pairs; pairs whose predicate is
                // not a custom attribute are skipped, and the list is sorted by name.
                if (this.values == null)
                {
                    this.values = new ObservableCollection<AttributeValuePairViewModel>(
                        from predicateObject in this.Node.Values
                        let v = this.CreateAttributeValuePair(predicateObject)
                        where v != null
                        orderby v.Attribute
                        select v);
                    this.values.CollectionChanged += this.ValuesCollectionChanged;
                }

                return this.values;
            }
		}

        /// <summary>
        /// Splits the attribute into its root and count.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="root">The root.</param>
        /// <param name="count">The count.</param>
        private static void SplitAttributeCount(string attribute, out string root, out int count)
        {
            // Takes the trailing digits as the count, e.g. "Row 12" gives root "Row" and count 12,
            // and "Row" gives count 0; a run of digits too long for an int is no count and stays
            // part of the root.
            Regex regex = new Regex(@"(\d+)$");
            Match match = regex.Match(attribute);
            if (match.Success && int.TryParse(match.Groups[0].Value, NumberStyles.Integer, CultureInfo.CurrentCulture, out count))
			{
                root = attribute.Substring(0, match.Groups[0].Index).TrimEnd();
            }
            else
            {
                root = attribute;
                count = 0;
            }
        }

        /// <summary>
        /// Handles the property changed event of the attribute value item.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void AttributeValuePairPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Guards against re-entry: setting Attribute below raises this event again for the
            // same item, which must not be handled twice.
            if (this.editItem == sender)
            {
                return;
            }

            this.editItem = (AttributeValuePairViewModel)sender;
            switch (e.PropertyName)
            {
                case "Value":
                    // Typing a value into the last row makes it a real entry, so it gets a name if
                    // blank and a new blank row is appended, keeping one empty row at the end.
                    if (this.Values[this.Values.Count - 1] == this.editItem)
                    {
                        if (string.IsNullOrWhiteSpace(this.editItem.Attribute))
                        {
                            this.editItem.Attribute = this.GenerateUniqueAttribute(this.editItem);
                        }

                        this.Values.Add(new AttributeValuePairViewModel());
                    }

                    break;
                case "Attribute":
                    // Renaming to a name already in use gets a number, e.g. a second "Phone"
                    // becomes "Phone 1".
                    string attribute = this.GenerateUniqueAttribute(this.editItem);
                    if (this.editItem.Attribute != attribute)
                    {
                        this.editItem.Attribute = attribute;
                    }

                    break;
            }

            this.editItem = null;
        }

        /// <summary>
        /// Begins editing the values.
        /// </summary>
        private void BeginEdit()
        {
            this.Values.Add(new AttributeValuePairViewModel());
        }

        /// <summary>
        /// Creates an attribute value pair view model.
        /// </summary>
        /// <param name="predicateObject">The predicate object pair.</param>
        /// <returns>An attribute value view model.</returns>
        private AttributeValuePairViewModel CreateAttributeValuePair(PredicateObjectPair predicateObject)
		{
            INode customAttribute = this.attributeContainer.GetAttribute(predicateObject.Predicate);
            if (customAttribute == null)
            {
                return null;
            }

            string attribute = (string)customAttribute[Rdfs.Label];
            string attributeValue = predicateObject.Object.ToString();

            AttributeValuePairViewModel item = new AttributeValuePairViewModel(attribute, attributeValue);
            item.PropertyChanged += this.AttributeValuePairPropertyChanged;
            return item;
		}

        /// <summary>
        /// Ends editing the values.
        /// </summary>
        private void EndEdit()
        {
            // Save values.
            var blankItems = new List<AttributeValuePairViewModel>();
            // Starts with every custom attribute currently on the node; each one still present in
            // the list is removed below, so what remains was deleted by the user.
            var remainingAttributes = new HashSet<Uri>(this.Node.Values.Select(v => this.attributeContainer.GetAttribute(v.Predicate)?.Uri).Where(v => v != null));
            bool modified = false;
            foreach (AttributeValuePairViewModel item in this.Values)
            {
                // Rows with a blank value are not saved, and their attributes stay in the removal
                // set.
                if (string.IsNullOrWhiteSpace(item.Value))
                {
                    blankItems.Add(item);
                }
                else
                {
                    // Looking up by name creates the attribute node if the name is new.
                    Uri attributeUri = this.attributeContainer.GetAttribute(item.Attribute).Uri;
                    remainingAttributes.Remove(attributeUri);

                    if (this.Node[attributeUri] as string != item.Value)
                    {
                        this.Node[attributeUri] = item.Value;
                        modified = true;
                    }
                }
            }

            // Save comments.
            if (this.Node[Rdfs.Comment] as string != this.Comments)
            {
                // A blank comment is stored as null, removing it from the node.
                this.Node[Rdfs.Comment] = string.IsNullOrWhiteSpace(this.Comments) ? null : this.Comments;
                modified = true;
            }

            // Remove any remaining attributes.
            foreach (Uri attributeUri in remainingAttributes)
            {
                this.Node[attributeUri] = null;
                modified = true;
            }

            // Remove any empty items.
            foreach (AttributeValuePairViewModel item in blankItems)
            {
                this.Values.Remove(item);
            }

            // The node is written back and the list re-sorted only when something changed.
            if (modified)
            {
                this.Container.AddReplace(this.Node);
                this.Sort();
            }
        }

        /// <summary>
        /// Generates a unique attribute.
        /// </summary>
        /// <param name="item">The item.</param>
        private string GenerateUniqueAttribute(AttributeValuePairViewModel item)
        {
            // Blank names start from "Row", so new rows become "Row", "Row 1", "Row 2" and so on.
            string attribute = string.IsNullOrWhiteSpace(item.Attribute) ? "Row" : item.Attribute.Trim();
            string baseAttribute;
            int replaceCount;
            SplitAttributeCount(attribute, out baseAttribute, out replaceCount);

            int counter = replaceCount;
            foreach (AttributeValuePairViewModel attributeItem in
                this.Values.Where(v => v != item && !string.IsNullOrWhiteSpace(v.Attribute)))
            {
                string testAttribute;
                int testAttributeCount;
                SplitAttributeCount(attributeItem.Attribute, out testAttribute, out testAttributeCount);
                if (string.Compare(testAttribute, baseAttribute, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }

                // The number picked is one above the highest used for the same root, compared
                // without regard to case, e.g. with "Row" and "Row 3" present a new "Row" becomes
                // "Row 4".
                counter = Math.Max(counter, testAttributeCount + 1);
            }

            // No clash raised the counter, so the name is returned as typed after trimming.
            if (counter <= replaceCount)
            {
                return attribute;
            }

            return baseAttribute + ' ' + counter;
        }
        
        /// <summary>
        /// Sorts the attribute collection.
        /// </summary>
        private void Sort()
        {
            // Replaces the collection rather than reordering it, dropping unnamed rows, and raises
            // "Values" so bindings pick up the new instance.
            this.values = new ObservableCollection<AttributeValuePairViewModel>(
                (from v in this.values where !string.IsNullOrWhiteSpace(v.Attribute) orderby v.Attribute select v));
            this.values.CollectionChanged += this.ValuesCollectionChanged;
            this.OnPropertyChanged("Values");
        }

        /// <summary>
        /// Handles the collection changed event for the <see cref="Values"/> collection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps handlers attached only to items currently in the list, so removed rows no
            // longer trigger naming or row appending.
            if (e.OldItems != null)
            {
                foreach (AttributeValuePairViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= this.AttributeValuePairPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (AttributeValuePairViewModel item in e.NewItems)
                {
                    item.PropertyChanged += this.AttributeValuePairPropertyChanged;
                }
            }
        }
    }
}
