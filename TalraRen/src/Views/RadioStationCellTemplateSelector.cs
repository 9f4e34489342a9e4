/*
 * Chooses the list cell template for each bound item: RadioStation separators get SeparatorCell,
 * and other stations get RadioStationCell on iOS or RadioStationCellAndroid on any other platform.
 */
using TalraRen.Cells;
using TalraRen.Models;
using Xamarin.Forms;

namespace TalraRen.Views
{
    public class RadioStationCellTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _separatorDataTemplate;
        private readonly DataTemplate _androidDataTemplate;
        private readonly DataTemplate _iosDataTemplate;

        /// <summary>
        /// All three templates are built once and reused for every item, rather than created on
        /// each selection.
        /// </summary>
        public RadioStationCellTemplateSelector()
        {
            _separatorDataTemplate = new DataTemplate(typeof(SeparatorCell));
            _androidDataTemplate = new DataTemplate(typeof(RadioStationCellAndroid));
            _iosDataTemplate = new DataTemplate(typeof(RadioStationCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is RadioStation station)
            {
                if (station.RadioStationCellType.Equals(RadioStationCellType.Separator))
                {
                    return _separatorDataTemplate;
                }

                return Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.iOS) ? _iosDataTemplate : _androidDataTemplate;
            }

            // Items that are not a RadioStation get null, so no template is chosen for them.
            return null;
        }
    }
}
