/*
 * Keeps a short list of distinct, trimmed search texts in a file beside the executable so they
 * persist between runs. The constructor reads the file back through the same Add used for new
 * entries, so stored and typed values follow one set of rules.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using Lib.Annotations;

namespace Lib.Tasks
{
  public class AdresssucheSpeichern
  {
    private const int _MaxItemCount = 10;
    private const string _ConfigFilename = "suche.dat";

    [NotNull]
    public StringCollection Items { get; }

    public AdresssucheSpeichern()
    {
      Items = new StringCollection();
      ReadConfig();
    }

    public void Clear()
    {
      Items.Clear();
    }

    /// <summary>
    /// Written after every item, so a saved file ends with it; when reading, Add drops the empty
    /// piece after the last separator.
    /// </summary>
    private const char _ListSeperator = (char) 004;

    public void Add([NotNull]string pValue)
    {
      string newValue = pValue.Trim();
      if (string.IsNullOrEmpty(newValue)) return;
      if (Items.Contains(newValue)) return;
      Items.Add(newValue);
    }

    public void Save()
    {
      // With no items the file is left untouched, so Clear followed by Save still brings back the
      // old entries on the next construction.
      if (Items.Count == 0)
        return;
      // Add appends, so index 0 holds the oldest entry; with 12 items the first two are removed
      // and 10 are written.
      while (Items.Count > _MaxItemCount)
        Items.RemoveAt(0);
      using (var writer = new StreamWriter(File.Create(FilePath())))
      {
        foreach (var item in Items)
          if (!string.IsNullOrEmpty(item))
            writer.Write(item + _ListSeperator);
        writer.Flush();
      }
    }

    private void ReadConfig()
    {
      if (!File.Exists(FilePath()))
        return;
      using (var reader = new StreamReader(File.OpenRead(FilePath())))
      {
        string line = reader.ReadLine();
        while (line != null)
        {
          if (!string.IsNullOrEmpty(line))
          {
            string[] items = line.Split(new[] {_ListSeperator});
            foreach (var item in items)
              Add(item);
          }
          line = reader.ReadLine();
        }
      }
    }

    [NotNull]
    private string FilePath()
    {
      string folder = Path.GetDirectoryName(Application.ExecutablePath);
      return Path.Combine(folder, _ConfigFilename);
    }
  }
}
