using UnityEngine;

/// <summary>
/// Dialog with a title and a message.
/// </summary>
public class NoticeDialogController : MonoBehaviour {
	[SerializeField]
	UILabel titleLabel;
	[SerializeField]
	UILabel contentLabel;

	public void Setup (string title, string content) {
		titleLabel.text = title;
		contentLabel.text = content;
	}
}
