/*
 * Chooses a hierarchical template per bound item: a meeting with a parent meeting, a normal root
 * meeting and any other root meeting each get their own template, and anything that isn't a
 * Meeting falls back to the root template.
 */
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.WebClients.MeetingServiceWS;

namespace BelreLor
{
    class MeetingsTemplateSelector : DataTemplateSelector
    {
        public HierarchicalDataTemplate rootAndSubsTemplate { get; set; }

        public HierarchicalDataTemplate rootTemplate { get; set; }

        public HierarchicalDataTemplate rootTopicAndOnlineTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var m = item as Meeting;
            if (m != null)
            {
                // The parent test runs first, so a child meeting gets rootAndSubsTemplate even
                // when IsNormalMeeting is true.
                if (m.ParentMeetingId != System.Guid.Empty)
                {
                    return rootAndSubsTemplate;
                }
                else if (m.IsNormalMeeting)
                {
                    return rootTemplate;
                }
                else
                {
                    return rootTopicAndOnlineTemplate;
                }
            }

            return rootTemplate;
        }
    }
}
