// Stands in for the dialog asset's DialogManager. A dialog is announced through onShow (the player prints it)
// and answered at once as a user pressing Yes/OK would: the callback gets true.
public class DialogManager
{
	public static DialogManager Instance { get; } = new DialogManager();
	public static event System.Action<string, string> onShow;

	// The button captions only label the missing on-screen dialog.
	public void SetLabel(string yes, string no, string close) { }

	public void ShowSubmitDialog(string title, string message, System.Action<bool> callback)
	{
		onShow?.Invoke(title, message);
		callback(true);
	}

	public void ShowSubmitDialog(string title, System.Action<bool> callback) => ShowSubmitDialog(title, "", callback);
}
