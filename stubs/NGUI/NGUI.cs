// Stand-in for the NGUI widget kit: the widgets the composer's scripts call, holding their values
// and laying out their children; nothing is drawn.
using System;
using UnityEngine;

public class UILabel : MonoBehaviour {
	public string text;
}

public class UIInput : MonoBehaviour {
	public string value;
}

public class UISprite : MonoBehaviour {
	public string spriteName;
}

public class UIPanel : MonoBehaviour {
	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
}

public class UIScrollView : MonoBehaviour {
	public UIPanel panel;
	/// <summary>Raised when a drag is let go.</summary>
	public Action onMomentumMove;
}

public class UICenterOnChild : MonoBehaviour {
	public GameObject centeredObject;
}

/// <summary>Lays its active children one cell under another.</summary>
public class UIGrid : MonoBehaviour {
	public float cellHeight = 100;

	public void Reposition () {
		int row = 0;
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild (i);
			if (child.gameObject.activeSelf) {
				child.localPosition = new Vector3 (0, -cellHeight * row++, 0);
			}
		}
	}
}

public class UIWrapContent : MonoBehaviour {
	public delegate void OnInitializeItem (GameObject go, int wrapIndex, int realIndex);

	public int itemSize = 100;
	public int minIndex;
	public int maxIndex;
	public OnInitializeItem onInitializeItem;

	/// <summary>Child i is laid at row -i and, inside minIndex..maxIndex, initialized with realIndex -i.</summary>
	public void ResetChildrenPositions () {
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild (i);
			child.localPosition = new Vector3 (0, -i * itemSize, 0);
			if (-i >= minIndex && -i <= maxIndex && onInitializeItem != null) {
				onInitializeItem (child.gameObject, i, -i);
			}
		}
	}
}

public static class SpringPanel {
	/// <summary>Moves the panel there at once.</summary>
	public static void Begin (GameObject go, Vector3 pos, float strength) {
		go.transform.localPosition = pos;
	}
}
