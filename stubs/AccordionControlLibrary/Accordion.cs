// Stand-in for Accordion of the AccordionControlLibrary library, which no registry here serves: a
// panel of Expanders in which expanding one collapses the others.
using System.Windows;
using System.Windows.Controls;

namespace AccordionControlLibrary
{
    public class Accordion : StackPanel
    {
        public Accordion()
        {
            AddHandler(Expander.ExpandedEvent, new RoutedEventHandler(OnExpanded));
        }

        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            foreach (UIElement child in Children)
            {
                Expander expander = child as Expander;
                if (expander != null && expander != e.OriginalSource)
                    expander.IsExpanded = false;
            }
        }
    }
}
