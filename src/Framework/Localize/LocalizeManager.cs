using System;
using System.Collections.Generic;
using Framework.Strings;
using Framework.Utils.Patterns;
using UnityEngine;

namespace Framework.Localize
{
  /// <summary>
  /// A simple localization collection object. Attaching this script to the game allows you to assign all localization data you need in one place.
  /// Each language is a separate text asset named after the language, with each label-value pair put onto its own line in the form KEY = VALUE.
  /// Please note that the following special symbols are supported: \n will be replaced with an actual newline. Preceeding a new line with // will COMMENT that line.
  /// </summary>
  public class LocalizeManager : Singleton<LocalizeManager>
  {
    public delegate void OnLanguageChangedDelegate();
    public event OnLanguageChangedDelegate OnLanguageChangedEvent;

    [SerializeField]
    private TextAsset[] _languages;
    [SerializeField] 
    private string _startingLanguage;

    /// <summary>
    /// Dictionary object holds all localized texts.
    /// Values are stored with keys in Dictionary.
    /// </summary>
    private Dictionary<string, string> _texts = new Dictionary<string, string>();

    /// <summary>
    /// Store current language string name
    /// </summary>
    private string _currentLanguage = string.Empty;
    public string CurrentLanguage
    {
      get { return _currentLanguage; }
    }

    public override void Awake()
    {
      base.Awake();
      // An empty starting language loads nothing, so GetText returns keys unchanged.
      SetLanguage(_startingLanguage);
    }

    public void SetLanguage(string language)
    {
      if (string.IsNullOrEmpty(language))
        return;

      // Reselecting the current language reloads nothing and raises no event.
      if (string.Equals(language, _currentLanguage))
        return;
      
      TextAsset asset = null;

      // Find the specified language in our database
      for( int i = 0; i < _languages.Length; ++i )
      {
        // Names match case-sensitively. Null entries are skipped, and setting i ends the loop so
        // the first match wins.
        if (_languages[i] != null && string.Equals(_languages[i].name, language))
        {
          asset = _languages[i];
          i = _languages.Length;
        }
      }

      // No data in the database? Exit the function, we've nothing to load
      if (asset == null)
        return;

      // Reached only with a matching asset. An unknown name keeps the previous language and texts
      // and raises no event.
      _currentLanguage = language;

      // Load localizations of the new language to database
      UpdateTexts(asset);

      if (OnLanguageChangedEvent != null)
        OnLanguageChangedEvent.Invoke();
      
    }

    /// <summary>
    /// Get Localized text with given key. If there is no Localized text give key name is returned.
    /// </summary>
    /// <param name="key">Unique key name that text pair with key</param>
    /// <returns>Localized text if specified, otherwise return key name</returns>
    public string GetText(string key)
    {
      string value;
      if (_texts.TryGetValue(key, out value))
        return value;

      return key;
    }

    public string GetTimeFormat(float seconds, bool localized = true)
    {
      string _DAY_ABBREV, _HOUR_ABBREV, _MIN_ABBREV, _SECONDS_ABBREV;
      // A missing abbreviation key comes back as the key, e.g. "_DAY_ABBREV".
      if (localized)
      {
        _DAY_ABBREV     = GetText("_DAY_ABBREV");
        _HOUR_ABBREV    = GetText("_HOUR_ABBREV");
        _MIN_ABBREV     = GetText("_MIN_ABBREV");
        _SECONDS_ABBREV = GetText("_SECONDS_ABBREV");
      }
      else
      {
        _DAY_ABBREV     = "d";
        _HOUR_ABBREV    = "h";
        _MIN_ABBREV     = "m";
        _SECONDS_ABBREV = "s";
      }

      string fullTime = StringEx.GetTimeFormat(seconds, _DAY_ABBREV, _HOUR_ABBREV, _MIN_ABBREV,_SECONDS_ABBREV);
      
      return fullTime;
    }
    public string GetTimeFormatDayHourMinutes(float seconds, bool localized)
    {
      string _DAY_ABBREV, _HOUR_ABBREV, _MIN_ABBREV;
      if (localized)
      {
        _DAY_ABBREV     = GetText("_DAY_ABBREV");
        _HOUR_ABBREV    = GetText("_HOUR_ABBREV");
        _MIN_ABBREV     = GetText("_MIN_ABBREV");
      }
      else
      {
        _DAY_ABBREV     = "d";
        _HOUR_ABBREV    = "h";
        _MIN_ABBREV     = "m";
      }

      string fullTime = StringEx.GetTimeFormatDayHourMinutes(seconds, _DAY_ABBREV, _HOUR_ABBREV, _MIN_ABBREV);
      
      return fullTime;
    }
    public string GetTimeFormat(int seconds, bool localized = true)
    {
      // A float holds whole numbers exactly only up to 16,777,216 seconds (about 194 days). Larger
      // counts may round.
      return GetTimeFormat((float)seconds, localized);
    }

    #region Helpers
    public List<string> GetAvailableLanguages()
    {
      List<string> languages = new List<string>();
      foreach (var textAsset in _languages)
      {
        languages.Add(textAsset.name);  
      }
      return languages;
    }

    /// <summary>
    /// Load and register key with translated value
    /// </summary>
    /// <param name="textAsset"></param>
    private void UpdateTexts(TextAsset textAsset)
    {
      var reader = new ByteReader(textAsset);
      // Replaces the whole table, so keys absent from the new file fall back to the key itself.
      _texts = reader.ReadDictionary();
    }
    #endregion

    /// <summary>
    /// Mini ByteReader that reads UTF-8 lines and key-value pairs from a byte buffer.
    /// </summary>
    private class ByteReader
    {
      private byte[] _buffer;
      private int _offset = 0;

      public ByteReader(byte[] bytes)
      {
        _buffer = bytes;
      }
      public ByteReader(TextAsset asset)
      {
        _buffer = asset.bytes;
      }
      /// <summary>
      /// Read a single line from the buffer.
      /// </summary>
      public string ReadLine()
      {
        // Bytes below 32 (newlines, tabs, blank lines) are skipped, but spaces are kept, so "  //
        // x" is not a comment.
        int max = _buffer.Length;

        // Skip empty characters
        while (_offset < max && _buffer[_offset] < 32)
        {
          ++_offset;
        }

        int end = _offset;

        if (end < max)
        {
          for (; ; )
          {
            if (end < max)
            {
              int c = _buffer[end++];

              if (c != '\n' && c != '\r')
                continue;
            }
            else ++end;


            // end is one past the terminator, or pushed past the buffer end when the last line has
            // none. Either way count drops one byte: "A=1\n" and "A=1" both give 3.
            string line = ReadLine(_buffer, _offset, end - _offset - 1);
            _offset = end;
            return line;
          }
        }
        _offset = max;
        // Null once only control bytes remain.
        return null;
      }
      /// <summary>
      /// Read a key-value pair of the following format: KEY = VALUE
      /// </summary>
      public Dictionary<string, string> ReadDictionary()
      {
        var dict = new Dictionary<string, string>();
        var separator = new char[] { '=' };

        while (canRead)
        {
          string line = ReadLine();
          if (line == null) break;

          // Comment line -- ignore it
          if (line.StartsWith("//")) continue;

          // Split the line using an equals sign as the separator
          var split = line.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
          // Splits at the first '=' only, so "A=b=c" keeps "b=c" as the value. "KEY=" or "=VALUE"
          // leaves one part and is skipped.
          if (split.Length != 2) continue;

          // Remove spaces
          var key = split[0].Trim();
          // Only values turn the two characters \n into a newline.
          var val = split[1].Trim().Replace("\\n", "\n");

          // A later duplicate key overwrites the earlier one.
          dict[key] = val; // Assign the dictionary entry
        }

        return dict;
      }

      public bool canRead
      {
        get
        {
          return _buffer != null && _offset < _buffer.Length;
        }
      }

      private static string ReadLine(byte[] buffer, int start, int count)
      {
        return System.Text.Encoding.UTF8.GetString(buffer, start, count);
      }
    }
	}
	  
}
