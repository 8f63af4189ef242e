using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace mireza.Common.UI
{
    /// <summary>
    /// The property grid's editor for a setting edited in its own window: the value is wrapped in
    /// a TProperty, shown in a TForm (IPropertyForm), and taken back when the form closes with OK.
    /// Cancel leaves the setting as it was.
    /// </summary>
    /// <typeparam name="TProperty">The wrapper of the value that the form edits.</typeparam>
    /// <typeparam name="TForm">The window that edits it.</typeparam>
    /// <typeparam name="TValue">The type of the setting.</typeparam>
    public class PropertyEditor<TProperty, TForm, TValue> : UITypeEditor
        where TProperty : IProperty<TValue>, new()
        where TForm : Form, IPropertyForm<IProperty<TValue>>, new()
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var property = new TProperty();
            if (value is TValue current)
            {
                property.Item = current;
            }

            using (var form = new TForm())
            {
                form.PropertyObject = property;
                var service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
                return result == DialogResult.OK ? form.PropertyObject.Item : value;
            }
        }
    }
}
