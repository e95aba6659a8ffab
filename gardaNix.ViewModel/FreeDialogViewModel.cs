/*
 * Drives a modal dialog with a header, body and up to two buttons, where the second button counts
 * down before it is enabled. The constructor attaches the view to the main window and starts the
 * countdown, which rewrites the button labels once per second. Show, Close and Hide pass through
 * to the dialog view.
 */
using System.Windows.Input;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace gardaNix.ViewModel
{
    public class FreeDialogViewModel : BaseViewModel, IFreeDialogViewModel
    {
        private string button2Content;
        public string Title { get; set; } = "gardaNix";

        private readonly IDispatcher _dispatcher;

        private int _countdown;
        private string _buttonText;
        private bool _isTimerRunning;

        public FreeDialogViewModel(IFreeDialogView dialogView, IMainViewModel mainViewModel) : base(dialogView)
        {
            // connect to owner
            dialogView.SetOwner(mainViewModel.View);

            // The task is not awaited, so the constructor returns at once while the countdown runs
            // on across its awaited delays.
            StartTimerAsync(countdown: 10); // start the countdown
        }

        public string Header { get; set; }
        public string Body { get; set; }
        public KeyValuePair<string, ICommand>? Button1 { get; set; }
        public string Button1Content => Button1?.Key;

        public string Button2Content
        {
            get => button2Content;
            set
            {
                button2Content = value;
                OnPropertyChanged(nameof(Button2Content));
            }
        }

        public ICommand Button1Action => Button1?.Value;
        /// <summary>
        /// A key that is null, empty or only whitespace hides the first button.
        /// </summary>
        public bool IsButton1Visible => !string.IsNullOrEmpty(Button1Content?.Trim());

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// With countdown 10 the labels start at "Connect (10)", drop by one after each one-second
        /// delay, and after ten ticks reach 0, which ends the loop and enables the button. A
        /// countdown of 0 or less skips the loop and enables the button at once.
        /// </summary>
        public async Task StartTimerAsync(int countdown)
        {
            _countdown = countdown; // Set the countdown value
            Button2Content = $"Connect ({_countdown})";
            ButtonText = $"Timer ({_countdown} seconds)";
            _isTimerRunning = true;

            while (_isTimerRunning && _countdown > 0)
            {
                await Task.Delay(1000); // Delay for 1 second

                _countdown--;
                ExecuteOnUIThread(() =>
                {
                    ButtonText = $"Timer ({_countdown} seconds)";
                    Button2Content = $"Connect ({_countdown})";
                });
            }

            if (_countdown <= 0)
            {
                IsBtnEnabled = true;
                Button2Content = $"Connect";
                _isTimerRunning = false;
                ExecuteOnUIThread(() =>
                {
                    ButtonText = "Time's up!";
                });
            }
        }

        private bool isBtnEnabled;

        public bool IsBtnEnabled
        {
            get => isBtnEnabled;
            set
            {
                isBtnEnabled = value;
                OnPropertyChanged(nameof(IsBtnEnabled));
            }
        }

        /// <summary>
        /// A null dialog result is reported as false.
        /// </summary>
        public bool Show(bool selfClose = false) => (View as IFreeDialogView).ShowDialog(selfClose) ?? false;

        public void Close() => (View as IFreeDialogView).Close(isOk: false);

        public void Hide() => (View as IFreeDialogView).Hide();

        /// <summary>
        /// The dialog closes before the attached command runs.
        /// </summary>
        public ICommand Button1Click => new RelayCommand(() =>
        {
            (View as IFreeDialogView).Close(isOk: true);
            Button1Action?.Execute(null); // also on close
        });

        public ICommand Button2Click => new RelayCommand(() =>
        {
            (View as IFreeDialogView).Close(isOk: true);
        });
    }
}
