using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using PokayokeToolsSettings.Product;
using System.IO;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.Common
{
    public partial class VersionInformationPane : PaneBase
    {
        override public string MenuTitle => LocExtension.GetLocalizedValue<string>("T_VersionInformation");

        private VersionInformationPaneViewModel viewModel;

        private List<VersionInformationPaneViewModel.DependencyLibrary> GetDependencyLibraries()
        {
            // A missing resource gives a null stream, and the method then returns an empty list.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Constants.ThirdpartyLicenseFileResourceIdentifier);

            List<VersionInformationPaneViewModel.DependencyLibrary> libs = new List<VersionInformationPaneViewModel.DependencyLibrary>();
            if (stream != null) {
                using (StreamReader sr = new StreamReader(stream))
                {
                  while (sr.Peek() > -1) {
                    var cols = sr.ReadLine().Split('\t');
                    // Each line must hold a name and a license separated by a tab, or cols[1] is
                    // out of range. Literal "\n" sequences become line breaks, so "Lib\tMIT\nText"
                    // yields name "Lib" and a two-line license.
                    libs.Add(new VersionInformationPaneViewModel.DependencyLibrary(cols[0].Trim(), cols[1].Replace("\\n", "\n").Trim()));
                  }
                }

            }

            return libs;
        }

        public VersionInformationPane(MainWindow mw) : base(mw)
        {
            InitializeComponent();

            mainWindow = mw;
            viewModel = new VersionInformationPaneViewModel(mw.ViewModel);

            var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string productVersion = info.ProductVersion;
            var copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));

            viewModel.ProductName = info.ProductName;
            viewModel.ProductVersion = productVersion;
            viewModel.BaseCopyrightString = copyright.Copyright;

            foreach (var lib in GetDependencyLibraries())
            {
              // The libraries are added to the collection the view model created, and the
              // collection is not replaced.
              viewModel.DependencyLibraries.Add(lib);
            }

            this.DataContext = viewModel;
        }

        override public void EventOccurred(ApplicationEvent ev)
            {
              switch (ev.Code) {
                case EventCode.LanguageChanged:
                  this.Refresh();
                  break;

                default:
                  break;
              }
            }

        public override void Refresh()
        {
            viewModel.ReloadFromMain();
        }

        override public bool CanVisible(IProduct product) => true;
    }
}
