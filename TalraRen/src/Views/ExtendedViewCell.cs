/*
 * A ViewCell that adds a bindable SelectedBackgroundColor value; this class only stores the value
 * and does not paint anything itself.
 */
using Xamarin.Forms;

namespace TalraRen.Views
{
    public class ExtendedViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to Color.Default and binds one-way.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(ExtendedViewCell), Color.Default, BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
