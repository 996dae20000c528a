using BrineNor.ViewModels;

namespace BrineNor.CustomData.Plugin
{
    /// <summary>
    /// A view model that represents a single attribute value.
    /// </summary>
    public class AttributeValuePairViewModel : ViewModelBase
    {
        /// <summary>
        /// A custom attribute name.
        /// </summary>
        private string attribute;

        /// <summary>
        /// A custom attribute value.
        /// </summary>
        private string attributeValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeValuePairViewModel"/> class.
        /// </summary>
        public AttributeValuePairViewModel()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeValuePairViewModel"/> class.
        /// </summary>
        /// <param name="attribute">A custom attribute name.</param>
        /// <param name="value">A custom attribute value.</param>
        public AttributeValuePairViewModel(string attribute, string value)
        {
            // The parameterless constructor leaves both fields null, which the edit list relies on
            // for its trailing blank row; this one rejects null so every pair loaded from the
            // store has a name and a value.
            if (attribute == null)
            {
                throw new System.ArgumentNullException("attribute");
            }

            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            this.attribute = attribute;
            this.attributeValue = value;
        }
        
        /// <summary>
        /// Gets or sets a custom attribute.
        /// </summary>
        public string Attribute
        {
            get
            {
                return this.attribute;
            }

            // Raising the change is what lets the owning list rename duplicates and auto-name
            // rows, so setting the field directly would skip that handling.
            set
            {
                this.attribute = value;
                this.OnPropertyChanged("Attribute");
            }
        }

        /// <summary>
        /// Gets or sets a custom attribute value.
        /// </summary>
        public string Value
        {
            get
            {
                return this.attributeValue;
            }

            // Raising "Value" on the last row is what makes the owning list append a fresh blank
            // row.
            set
            {
                this.attributeValue = value;
                this.OnPropertyChanged("Value");
            }
        }
    }
}
