// The game's typewriter for dialogue text: reveals a line one character at a time on the sibling
// TextMeshPro text, reporting each shown character and the end of the line.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// ShowText puts the whole line into the text at once and hides it with maxVisibleCharacters.
/// Update then raises the visible count by one each time unscaled time passes waitTimePerCharacter
/// times the multiplier, firing onCharacterVisible per character. Finish is reached at the end of
/// the line or through SkipTypewriter; it stops typing and fires onTextShowed.
/// </summary>
public class NWTextAnimatorPlayer : MonoBehaviour
{
    [System.Serializable]
    public class CharacterEvent : UnityEvent<char>
    {
    }

    public float waitTimePerCharacter = 0.03f;
    public UnityEvent onTextShowed = new UnityEvent();
    public CharacterEvent onCharacterVisible = new CharacterEvent();

    private TMP_Text _text;
    private string _fullText = "";
    private int _visibleCount;
    private float _timer;
    private float _waitTimeMultiplier = 1f;
    private bool _typing;

    private void Awake()
    {
        _text = GetComponent<TMP_Text>();
    }

    public void ShowText(string text)
    {
        _fullText = text ?? "";
        _visibleCount = 0;
        _timer = 0f;
        // An empty or null line starts no typing and never fires onTextShowed.
        _typing = _fullText.Length > 0;
        if (_text != null)
        {
            _text.text = _fullText;
            _text.maxVisibleCharacters = 0;
        }
    }

    public void SetWaitTimeMultiplier(float multiplier)
    {
        _waitTimeMultiplier = multiplier;
    }

    public void SkipTypewriter()
    {
        // Skipping when not typing does nothing, so onTextShowed fires at most once per line.
        if (!_typing)
        {
            return;
        }
        _visibleCount = _fullText.Length;
        Finish();
    }

    private void Update()
    {
        if (!_typing)
        {
            return;
        }
        _timer += Time.unscaledDeltaTime;
        float wait = waitTimePerCharacter * _waitTimeMultiplier;
        // A long frame catches up several characters: with a wait of 0.03 and a 0.1 s frame, three
        // show and 0.01 s carries over.
        while (_typing && _timer >= wait)
        {
            _timer -= wait;
            char c = _fullText[_visibleCount];
            _visibleCount++;
            if (_text != null)
            {
                _text.maxVisibleCharacters = _visibleCount;
            }
            onCharacterVisible.Invoke(c);
            if (_visibleCount >= _fullText.Length)
            {
                Finish();
            }
            // With a zero or negative wait, the timer test always passes, so the rest of the line
            // is revealed in one step and onCharacterVisible fires only for the first character.
            if (wait <= 0f && _typing)
            {
                _visibleCount = _fullText.Length;
                Finish();
            }
        }
    }

    private void Finish()
    {
        _typing = false;
        if (_text != null)
        {
            _text.maxVisibleCharacters = _visibleCount;
        }
        onTextShowed.Invoke();
    }
}
