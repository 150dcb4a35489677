/*
 * Edits the free-text description of the issue, starting from the text saved in local storage. The
 * form counts as dirty while the text differs from that starting text, and only then is
 * SaveCommand enabled. Saving stores the text and navigates back with a "descriptionUpdated" flag.
 * ReadQrCommand only toggles IsQrScanning.
 */
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using TyckTill.Helpers;
using TyckTill.Services;
using TyckTill.Views;

namespace TyckTill.ViewModels
{
    public class DescriptionPageViewModel : BaseViewModel
    {
        private readonly ILocalStorage _localStorage;
        private string _description;
        private readonly string _initialText;
        private bool _isQrScanning;

        public string Description
        {
            get => _description;
            set
            {
                SetProperty(ref _description, value);
                IsDirty = Description != _initialText;

                // The save command's enabled state is re-evaluated on the main thread.
                MainThread.BeginInvokeOnMainThread(() => SaveCommand.ChangeCanExecute());
            }
        }

        public bool IsQrScanning
        {
            get => _isQrScanning;
            set
            {
                SetProperty(ref _isQrScanning, value);
            }
        }

        public Command SaveCommand { get; }

        public ICommand ReadQrCommand { get; }

        public DescriptionPageViewModel(ILocalStorage localStorage)
            : base(PageType.HelpPage_Description)
        {
            _localStorage = localStorage;

            Title = "Ange beskrivning";
            // SaveCommand must exist before Description is first assigned, because the Description
            // setter calls its ChangeCanExecute.
            SaveCommand = new Command(GoBackWithSaving, () => IsDirty);
            ReadQrCommand = new Command(() => { HandleQrRead(); });
            // Assignment runs right to left, so _initialText is set before the setter compares
            // against it. The form therefore starts out not dirty.
            Description = _initialText = _localStorage.GetValue<string>(StorageType.Description);
            _isQrScanning = false;
        }

        protected override async void GoBackWithSaving()
        {
            await _localStorage.SetValue(StorageType.Description, _description);
            // Stores the text even when it is unchanged. The home page's Description setter
            // ignores the flag's value and just re-reads storage.
            await Shell.Current.GoToAsync("..?descriptionUpdated=true", true);
        }

        private void HandleQrRead()
        {
            if (_isQrScanning)
            {
                IsQrScanning = false;
            }
            else
            {
                IsQrScanning = true;
            }
        }
    }
}
