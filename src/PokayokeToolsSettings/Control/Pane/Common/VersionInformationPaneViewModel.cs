using PokayokeToolsSettings.Product;
using System.Collections.ObjectModel;
using System.Linq;

namespace PokayokeToolsSettings.Control.Pane.Common
{
    public class VersionInformationPaneViewModel : ViewModelBase
    {
        private string productName;
        private string productVersion;
        private string baseCopyrightString;
        private ObservableCollection<DependencyLibrary> dependencyLibraries;

        public class DependencyLibrary
        {
            public string Name { get; }
            public string LicenseString { get; }

            public DependencyLibrary(string name, string licenseString)
            {
                Name = name;
                LicenseString = licenseString;
            }
        }

        public string ProductName { get => productName; set => SetProperty(ref productName, value); }
        /// <summary>
        /// The stored value is shown with a "V" prefix, so "1.2.3" reads "V1.2.3", and the initial
        /// empty value reads "V".
        /// </summary>
        public string ProductVersion { get => "V" + productVersion; set => SetProperty(ref productVersion, value); }
        public string BaseCopyrightString { get => baseCopyrightString; set => SetProperty(ref baseCopyrightString, value); }

        public ObservableCollection<DependencyLibrary> DependencyLibraries { get => dependencyLibraries; set => SetProperty(ref dependencyLibraries, value); }
        /// <summary>
        /// Each entry is its name, a newline and its license text. Entries are separated by a blank
        /// line, "---" and another blank line.
        /// </summary>
        public string Dependencies => string.Join("\n\n---\n\n", DependencyLibraries.Select((lib) => lib.Name + "\n" + lib.LicenseString));

        public VersionInformationPaneViewModel(ViewModel mw) : base(mw)
        {
            ProductName = string.Empty;
            ProductVersion = string.Empty;
            BaseCopyrightString = string.Empty;
            // The field is set directly, so the collection exists before the pane adds entries and
            // no change notification is raised.
            dependencyLibraries = new ObservableCollection<DependencyLibrary>();
        }
    }
}
