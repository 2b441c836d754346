/*
 * Holds the top pane's bindable state: the title, the explanation text, the connection flag
 * forwarded from the main view model, and the language list with its current selection. The
 * selection is derived from Language and is never stored. Any change to Language or any Refresh
 * therefore raises the notifications that make bindings read it again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.Common
{
    public class TopPaneViewModel : ViewModelBase
    {
        public class LanguageSet
        {
            /// <summary>
            /// The display name is looked up on every read, so it follows the language that is
            /// current when a binding re-reads it.
            /// </summary>
            public string DisplayName => LocExtension.GetLocalizedValue<string>(DisplayNameKey);
            public string Code { get; }
            public string DisplayNameKey { get; }
            public LanguageSet(string code, string displayNameKey)
            {
                Code = code;
                DisplayNameKey = displayNameKey;
            }
        }

        public bool Connected => MainViewModel.Connected;

        private string title;
        private string explanationString;
        private string language;
        private ObservableCollection<LanguageSet> supportedLanguages;

        public override string Language
        {
            get => language;

            set
            {
                SetProperty(ref language, value);
                // SelectedLanguage and SupportedLanguages depend on Language, so their
                // notifications are raised here to keep the combo box in step.
                RaisePropertyChanged("SupportedLanguages");
                RaisePropertyChanged("SelectedLanguage");
            }
        }

        public LanguageSet SelectedLanguage
        {
            get {

                LanguageSet selectedLanguage = SupportedLanguages.FirstOrDefault(
                    (supportedLanguageSet) => supportedLanguageSet.Code == Language
                    );

                // An unknown code falls back to the en-US entry. For example, "fr-FR" selects
                // English. The result is null only if neither code is in the list.
                return selectedLanguage ?? SupportedLanguages.FirstOrDefault(
                    (supportedLanguageSet) => supportedLanguageSet.Code == "en-US"
                    );
            }
        }

        public ObservableCollection<LanguageSet> SupportedLanguages
        {
            get => supportedLanguages;
            set => SetProperty(ref supportedLanguages, value);
        }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string ExplanationString
        {
            get => explanationString;
            set => SetProperty(ref explanationString, value);
        }

        public TopPaneViewModel(ViewModel vm) : base(vm)
        {
            title = string.Empty;
            explanationString = string.Empty;
            Refresh();
        }

        public void Refresh()
        {
            // The field is written directly, so no setter notifications fire. The SelectedLanguage
            // notification at the end covers the change instead.
            language = MainViewModel.Language;

            // The list is rebuilt with new objects on each refresh, so bound items re-read their
            // localized DisplayName after a language change.
            SupportedLanguages = new ObservableCollection<LanguageSet>()
            {
                new LanguageSet("ja-JP", "Japanese"),
                new LanguageSet("en-US", "English"),
            };

            // Connected only passes through the main view model's value, so nothing raises its
            // change automatically.
            RaisePropertyChanged("Connected");

            RaisePropertyChanged("SelectedLanguage");
        }
    }
}
