using System.Collections.Generic;
using System.Windows.Input;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// The modal dialog that ShowDialog fills: a header, a body and up to two buttons, each closing
    /// the dialog before its command runs.
    /// </summary>
    public class DialogViewModel : BaseViewModel, IDialogViewModel
    {
        public DialogViewModel(IDialogView view, IMainViewModel mainViewModel) : base(view)
        {
            view.SetOwner(mainViewModel.View);
        }

        public string Header { get; set; }
        public string Body { get; set; }
        public KeyValuePair<string, ICommand>? Button1 { get; set; }
        public KeyValuePair<string, ICommand>? Button2 { get; set; }
        public string Button1Content => Button1?.Key;
        public string Button2Content => Button2?.Key;
        public bool IsButton1Visible => !string.IsNullOrEmpty(Button1Content?.Trim());
        public bool IsButton2Visible => !string.IsNullOrEmpty(Button2Content?.Trim());

        public bool Show(bool selfClose = false) => (View as IDialogView).ShowDialog(selfClose) ?? false;

        public ICommand Button1Click => new RelayCommand(() =>
        {
            (View as IDialogView).Close(isOk: true);
            Button1?.Value?.Execute(null);
        });

        public ICommand Button2Click => new RelayCommand(() =>
        {
            (View as IDialogView).Close(isOk: false);
            Button2?.Value?.Execute(null);
        });
    }
}
