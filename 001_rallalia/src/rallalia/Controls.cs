namespace rallalia
{
    /// <summary>
    /// A drug in the accordion of MainWindow.
    /// </summary>
    public class Expander : System.Windows.Controls.Expander
    {
        public int DragID { get; set; }
    }

    /// <summary>
    /// A section in the list of a drug's sections.
    /// </summary>
    public class ListBoxItem : System.Windows.Controls.ListBoxItem
    {
        public string SectionCode { get; set; }
    }

    /// <summary>
    /// A section's results in the results panel.
    /// </summary>
    public class StackPanel : System.Windows.Controls.StackPanel
    {
        public string SectionCode { get; set; }
    }
}
