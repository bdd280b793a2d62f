using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace rallalia {
    public partial class AboutWindow {

        #region Private members

        // We use these for the reflected properties
        private const string propertyNameTitle = "Title";
        /// <summary>
        /// Each name must match a public instance property on the attribute type it is used with,
        /// e.g. AssemblyProductAttribute.Product. A mismatch falls back to the XML resource without
        /// error.
        /// </summary>
        private const string propertyNameDescription = "Description";
        private const string propertyNameProduct = "Product";
        private const string propertyNameCopyright = "Copyright";
        private const string propertyNameCompany = "Company";

        // We query in an XML document called aboutProvider
        private const string xPathRoot = @"ApplicationInfo/";
        /// <summary>
        /// Paths are evaluated against the document node, so ApplicationInfo must be the root
        /// element of the aboutProvider XML.
        /// </summary>
        private const string xPathTitle = xPathRoot + @"Title";
        private const string xPathVersion = xPathRoot + @"Version";
        private const string xPathDescription = xPathRoot + @"Description";
        private const string xPathProduct = xPathRoot + @"Product";
        private const string xPathCopyright = xPathRoot + @"Copyright";
        private const string xPathCompany = xPathRoot + @"Company";
        private const string xPathLink = xPathRoot + @"Link";
        /// <summary>
        /// Selects the Uri attribute of Link, not its text; GetLogicalResourceString returns the
        /// attribute's value for it.
        /// </summary>
        private const string xPathLinkUri = xPathRoot + @"Link/@Uri";

        // Resource file XML document
        private XmlDocument xmlDoc;

        #endregion

        // Protected constructor to avoid C# warnings, see https://social.msdn.microsoft.com/Forums/en-US/25712939-258e-4f8f-81a8-ff93580f616b/caution-xamlcompilationerror-custom-markup-extension-must-not-have-a-private-constructor
        protected AboutWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Create a new instance of the AboutWindow class
        /// </summary>
        /// <param name="parent">The owning window</param>
        public AboutWindow(Window parent) : this() {
            // Owner is required for WindowStartupLocation=CenterOwner in the XAML to center this
            // window on the parent.
            this.Owner = parent;
        }

        /// <summary>
        /// Navigate to the uri when the hyperlink is clicked
        /// </summary>
        private void hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            // A null or empty URI leaves the event unhandled and starts nothing.
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString)) {
                // AbsoluteUri needs an absolute URI, as in the aboutProvider data; a relative one
                // throws here.
                string uri = e.Uri.AbsoluteUri;
                // Hands the URL to the shell so the default handler opens it. Handled stops the
                // Hyperlink from navigating on its own.
                Process.Start(new ProcessStartInfo(uri));
                e.Handled = true;
            }
        }

        #region Properties

        /// <summary>
        /// Return the Title of the Product.
        /// </summary>
        public string ProductTitle {
            get {
                // First we try the assembly title
                string title = this.CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);

                // If that's empty attempt to get the name of the executing assembly.
                if (string.IsNullOrEmpty(title)) {
                    title = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return title;
            }
        }

        /// <summary>
        /// Return the Version of the Product.
        /// </summary>
        public string Version {
            get {
                string version = string.Empty;

                // First we try the assembly version
                Version objVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (objVersion != null) {
                    version = objVersion.ToString();
                } else {
                    // Attempt to get the logical resource
                    version = GetLogicalResourceString(xPathVersion);
                }
                return version;
            }
        }

        public string pId {
            get {
                return App.pId;
            }
        }

        /// <summary>
        /// Return the Description of the Product.
        /// </summary>
        public string Description {
            get {
                return this.CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
            }
        }

        /// <summary>
        /// Return the Product of the Product.
        /// </summary>
        public string Product {
            get {
                return this.CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
            }
        }

        /// <summary>
        /// Return the Copyright of the Product.
        /// </summary>
        public string Copyright {
            get {
                return this.CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }

        /// <summary>
        /// Return the Company of the Product.
        /// </summary>
        public string Company {
            get {
                return this.CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }

        /// <summary>
        /// Read only from the XML resource, with no attribute lookup.
        /// </summary>
        public string LinkText {
            get {
                return GetLogicalResourceString(xPathLink);
            }
        }

        public string LinkUri {
            get {
                return GetLogicalResourceString(xPathLinkUri);
            }
        }

        /// <summary>
        /// Calculate a Property's value by looking first at its matching
        /// assembly attribute. If that is empty it uses whatever was defined
        /// in the Resource file.
        /// </summary>
        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery) {
            string value = string.Empty;

            // First attempt to get the value from the assembly attribute
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            // Only the first attribute of type T is read, and inherited attributes are ignored.
            if (attributes.Length > 0) {
                PropertyInfo propInfo = attributes[0].GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
                if (propInfo != null) {
                    value = propInfo.GetValue(attributes[0], null) as string;
                }
            }

            // If that's empty attempt to get the value from the resource file
            if (value == string.Empty) {
                value = GetLogicalResourceString(xpathQuery);
            }
            return value;
        }


        /// <summary>
        /// Return the XML stored behind the xmlDataProvider found in the resources.
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument {
            get {
                // The document is cached once found. A missing resource is not cached, so the
                // lookup repeats on each call.
                if (xmlDoc == null) {
                    // Try find the resource
                    XmlDataProvider xmlDataSource = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (xmlDataSource != null) {
                        xmlDoc = xmlDataSource.Document;
                    }
                }
                return xmlDoc;
            }
        }

        /// <summary>
        /// Execute the query on the resource file
        /// </summary>
        /// <returns>The string representaion of the query</returns>
        protected virtual string GetLogicalResourceString(string xpathQuery) {
            string returnValue = string.Empty;
            XmlDocument doc = this.ResourceXmlDocument;

            if (doc != null) {
                XmlNode node = doc.SelectSingleNode(xpathQuery);

                // The node can either be an XmlNode or an XmlAttribute
                if (node != null) {
                    // Link/@Uri yields the attribute's value, while Link yields its text, "More
                    // information".
                    if (node is XmlAttribute) {
                        returnValue = node.Value;
                    } else {
                        returnValue = node.InnerText;
                    }
                }
            }
            // Empty string when the resource or node is missing.
            return returnValue;
        }

        #endregion

    }
}
