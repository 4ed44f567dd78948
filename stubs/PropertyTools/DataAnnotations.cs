// Stand-in for the property-grid attribute package (PropertyTools.DataAnnotations): marks only.
using System;

namespace PropertyTools.DataAnnotations
{
    public enum SelectorStyle
    {
        /// <summary>
        /// This stub defines only ComboBox, while the PropertyTools SelectorStyle enum has further
        /// styles.
        /// </summary>
        ComboBox,
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BrowsableAttribute : Attribute
    {
        public BrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SelectorStyleAttribute : Attribute
    {
        public SelectorStyleAttribute(SelectorStyle selectorStyle)
        {
            SelectorStyle = selectorStyle;
        }

        public SelectorStyle SelectorStyle { get; }
    }
}
