/*
 * Picks the grouped characteristic template when the item carries a non-empty group name, and the
 * plain template otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;

namespace BelreLor
{
    public class ValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CharacteristicsTemplate { get; set; }
        public DataTemplate CharacteristicsTemplateWithGroup { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items must be CharacteristicDetail instances. Any other type makes the cast throw.
            CharacteristicDetail data = (CharacteristicDetail)item;

            if (string.IsNullOrEmpty(data.CharacteristicGroupName))
            {
                return this.CharacteristicsTemplate;
            }
            return this.CharacteristicsTemplateWithGroup;
        }
    }
}
