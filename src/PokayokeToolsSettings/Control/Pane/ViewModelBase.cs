/*
 * Base for pane view models: it copies the main view model's language at construction and again in
 * ReloadFromMain, raising change notification through Prism's SetProperty.
 */
using Prism.Mvvm;


namespace PokayokeToolsSettings.Control.Pane
{
    public abstract class ViewModelBase : BindableBase, IPaneViewModel
    {
        private ViewModel mainViewModel = null;
        private string language = null;

        public ViewModel MainViewModel { get => mainViewModel; private set => SetProperty(ref mainViewModel, value); }
        public virtual string Language { get => language; set { SetProperty(ref language, value); } }

        public ViewModelBase(ViewModel vm)
        {
            // Fields are set directly, so construction raises no PropertyChanged.
            mainViewModel = vm;
            language = vm.Language;
        }

        public void ReloadFromMain()
        {
            // Goes through the setter, so bindings are notified, but only when the language
            // actually differs.
            Language = mainViewModel.Language;
        }
    }
}
