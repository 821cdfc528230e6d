/*
 * A text field shown through a TextMesh and edited with the platform TouchScreenKeyboard. Gaining
 * focus or a Tap starts the KeyboardInput coroutine only when no keyboard is open. The coroutine
 * copies the keyboard text into SetText each frame and raises BeganTyping, TextUpdate, and then
 * FinishedTyping or CancelledTyping before dropping focus. SetText caps the length, masks secure
 * text, crops it to the background width, and raises TextUpdate only on change. SetFakeText shows
 * a masked placeholder of a given length without holding any real text.
 */
using System.Collections;
using UnityEngine;

public class TextBox : GUIInputObject
{
	public enum EventPhase
	{
		BeganTyping,
		TextUpdate,
		FinishedTyping,
		CancelledTyping
	}

	public class Event
	{
		public TextBox textBox;

		public EventPhase phase;

		public Event(TextBox textBox, EventPhase phase)
		{
			this.textBox = textBox;
			this.phase = phase;
		}
	}

	private const char SecureChar = '*';

	private const char CaretChar = '_';

	public static bool IsTyping
	{
		get;
		private set;
	}

	public TouchScreenKeyboardType type = TouchScreenKeyboardType.ASCIICapable;

	public TextMesh mesh;

	public MeshRenderer background;

	public GameObject fadeBackgroundObject;

	public bool autocorrection;

	public bool multiline;

	public bool secure;

	public bool alert;

	public TextMesh[] suggestionEntries;

	private GUIObject[] suggestionGUI;

	private BoxCollider[] suggestionCollider;

	private int fakeLength;

	private int inputCaret;

	private float maxVisualLength;

	private TouchScreenKeyboard keyboard;

	public Color defaultColor = Color.white;

	public Color activeColor = new Color(1f, 200f / 255f, 200f / 255f, 1f);

	public int maxInputLength = 20;

	public float spaceBetweenSuggestions = 25f;

	private string mText = string.Empty;

	public bool fake
	{
		get;
		private set;
	}

	public string text
	{
		get
		{
			return mText;
		}
		set
		{
			SetText(value);
		}
	}

	private void Start()
	{
		if (background != null)
		{
			MeshFilter component = background.GetComponent<MeshFilter>();
			Bounds bounds = component.mesh.bounds;
			// The background mesh width in parent units minus a 16-unit margin; for example, a
			// 1-unit mesh at scale 200 gives 184.
			maxVisualLength = bounds.size.x * background.transform.localScale.x - 16f;
		}
		else
		{
			maxVisualLength = float.MaxValue;
		}
		// fake can only be true here if SetFakeText ran before Start.
		if (fake)
		{
			SetFakeText(fakeLength);
		}
		else
		{
			SetText(mText);
		}
		suggestionGUI = new GUIObject[suggestionEntries.Length];
		suggestionCollider = new BoxCollider[suggestionEntries.Length];
		// suggestionEntries must be assigned; each entry's GUIObject, if it has one, starts
		// hidden.
		for (int i = 0; i < suggestionEntries.Length; i++)
		{
			suggestionGUI[i] = suggestionEntries[i].GetComponent<GUIObject>();
			suggestionCollider[i] = suggestionEntries[i].GetComponent<BoxCollider>();
			if (suggestionGUI[i] != null)
			{
				suggestionGUI[i].Hide(false);
			}
		}
	}

	private IEnumerator KeyboardInput()
	{
		RaiseEvent(new Event(this, EventPhase.BeganTyping));
		keyboard = TouchScreenKeyboard.Open(mText, type, autocorrection, multiline, secure, alert);
		if (fadeBackgroundObject != null)
		{
			fadeBackgroundObject.SetActive(value: true);
		}
		// Polls once per frame until the keyboard closes.
		while (keyboard.active)
		{
			SetText(keyboard.text);
			yield return new WaitForEndOfFrame();
		}
		if (fadeBackgroundObject != null)
		{
			fadeBackgroundObject.SetActive(value: false);
		}
		inputCaret = 0;
		SetText(keyboard.text);
		if (keyboard.done)
		{
			RaiseEvent(new Event(this, EventPhase.FinishedTyping));
		}
		else
		{
			RaiseEvent(new Event(this, EventPhase.CancelledTyping));
		}
		// Clearing keyboard lets StartInput open a new keyboard later.
		keyboard = null;
		SetFocus(false);
	}

	private void SetText(string txt)
	{
		// The change check runs before truncation.
		bool changed = txt != mText;
		if (txt.Length > maxInputLength)
		{
			txt = txt.Substring(0, maxInputLength);
		}
		fake = false;
		mText = txt;
		string text = mText;
		if (secure)
		{
			// One '*' per character; for example, "abc" shows "***".
			text = string.Empty.PadLeft(mText.Length, '*');
		}
		// The caret is clamped to [0, length], and the crop is given one past it.
		inputCaret = Mathf.Clamp(inputCaret, 0, mText.Length);
		if (mesh != null)
		{
			text = TextUtility.CropText(mesh.font, text, inputCaret + 1, maxVisualLength);
			mesh.text = text;
		}
		if (changed)
		{
			RaiseEvent(new Event(this, EventPhase.TextUpdate));
		}
	}

	public void SetFakeText(int len)
	{
		if (!secure)
		{
			// Only valid in secure mode; any other call throws.
			throw new System.Exception("Method only supposed to be called in hidden password mode");
		}
		fake = true;
		fakeLength = len;
		string text = string.Empty.PadLeft(len, '*');
		if (mesh != null)
		{
			text = TextUtility.CropText(mesh.font, text, maxVisualLength);
			mesh.text = text;
		}
	}

	private void StartInput()
	{
		if (keyboard == null)
		{
			StartCoroutine(KeyboardInput());
		}
	}

	protected override void OnFocusGained()
	{
		IsTyping = true;
		StartInput();
		if (background != null)
		{
			background.material.color = activeColor;
		}
	}

	protected override void OnFocusLost()
	{
		IsTyping = false;
		if (keyboard != null)
		{
			// Closing the keyboard ends the coroutine's polling loop on its next check.
			keyboard.active = false;
		}
		if (background != null)
		{
			background.material.color = defaultColor;
		}
	}

	protected override void OnPressed(TouchEvent ev)
	{
		// Only a Tap opens the keyboard; the BeginTouch before it is ignored.
		if (ev.flag == TouchFlag.Tap)
		{
			StartInput();
		}
	}
}
