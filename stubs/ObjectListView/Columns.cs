// Stand-in for ObjectListView (BrightIdeasSoftware): columns that read and write an aspect of a model object.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);
    public delegate void AspectPutterDelegate(object rowObject, object newValue);
    public delegate string AspectToStringConverterDelegate(object value);
    public delegate object ImageGetterDelegate(object rowObject);

    /// <summary>
    /// A column of an ObjectListView. Its value for a row is AspectGetter(row) when set, else the
    /// property named by AspectName; AspectPutter (or that property) stores an edited value.
    /// </summary>
    public class OLVColumn : ColumnHeader
    {
        public OLVColumn()
        {
            IsEditable = true;
            IsVisible = true;
            MaximumWidth = -1;
            MinimumWidth = -1;
        }

        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        public AspectPutterDelegate AspectPutter { get; set; }
        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }
        public string AspectToStringFormat { get; set; }
        public ImageGetterDelegate ImageGetter { get; set; }
        public Rectangle? CellPadding { get; set; }
        public HorizontalAlignment? HeaderTextAlign { get; set; }
        public bool CheckBoxes { get; set; }
        public bool FillsFreeSpace { get; set; }
        public bool Hideable { get; set; }
        public bool IsEditable { get; set; }
        public bool IsVisible { get; set; }
        public int MaximumWidth { get; set; }
        public int MinimumWidth { get; set; }
        public bool UseInitialLetterForGroup { get; set; }
        public BaseRenderer Renderer { get; set; }

        public object GetValue(object rowObject)
        {
            if (rowObject == null)
                return null;
            if (AspectGetter != null)
                return AspectGetter(rowObject);
            PropertyInfo property = FindProperty(rowObject);
            return property == null ? null : property.GetValue(rowObject, null);
        }

        public void PutValue(object rowObject, object newValue)
        {
            if (rowObject == null)
                return;
            if (AspectPutter != null)
            {
                AspectPutter(rowObject, newValue);
                return;
            }
            PropertyInfo property = FindProperty(rowObject);
            if (property == null || !property.CanWrite)
                return;
            Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value = newValue;
            if (value != null && !target.IsInstanceOfType(value))
                value = target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target);
            property.SetValue(rowObject, value, null);
        }

        public string GetStringValue(object rowObject)
        {
            object value = GetValue(rowObject);
            if (AspectToStringConverter != null)
                return AspectToStringConverter(value) ?? string.Empty;
            if (value == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(AspectToStringFormat))
                return string.Format(AspectToStringFormat, value);
            return value.ToString();
        }

        public CheckState GetCheckState(object rowObject)
        {
            object value = GetValue(rowObject);
            if (value is CheckState)
                return (CheckState)value;
            if (value is bool)
                return (bool)value ? CheckState.Checked : CheckState.Unchecked;
            return CheckState.Indeterminate;
        }

        /// <summary>The image of the row: an index or a key of the list view's small image list.</summary>
        public Image GetImage(object rowObject, ImageList images)
        {
            if (ImageGetter == null || images == null)
                return null;
            object key = ImageGetter(rowObject);
            if (key is int)
            {
                int index = (int)key;
                return index >= 0 && index < images.Images.Count ? images.Images[index] : null;
            }
            if (key is string)
                return images.Images.ContainsKey((string)key) ? images.Images[(string)key] : null;
            return key as Image;
        }

        private PropertyInfo FindProperty(object rowObject)
        {
            if (string.IsNullOrEmpty(AspectName))
                return null;
            return rowObject.GetType().GetProperty(AspectName, BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
