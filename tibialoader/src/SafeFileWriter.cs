/*
 * Writes go to the path plus ".tmp", and Dispose closes that file and moves or replaces it onto
 * the target, so the target changes only after writing ends. A failure to open the temp file is
 * kept in WriterException rather than thrown, leaving Writer null so Dispose does nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

class SafeFileWriter : IDisposable {

  string tempPath;
  string path;

  public StreamWriter Writer { get; private set; }
  public Exception WriterException { get; private set; }

  public SafeFileWriter(string path) {
    this.path = path;
    tempPath = path + ".tmp";
    try {
      Writer = new StreamWriter(tempPath);
    } catch (Exception e) {
      WriterException = e;
    }
  }

  public void Dispose() {
    if (Writer != null) {
      Writer.Close();
      Writer = null;
      // now let's try to replace: sometimes causes IOexception, so retry.
      int tries;
      // IOException is retried up to 10 times, 100 ms apart; any other exception ends the loop at
      // once with its exception kept.
      for (tries = 0; tries < 10; ++tries) {
        try {
          if (!File.Exists(path)) {
            File.Move(tempPath, path);
          } else {
            File.Replace(tempPath, path, null);
          }
          Console.WriteLine("SafeFileWriter {0} Dispose: took us {1} tries.", path, tries + 1);
          WriterException = null;
        } catch (IOException e) {
          WriterException = e;
          Thread.Sleep(100);
          continue;
        } catch (Exception e) {
          WriterException = e;
        }
        break;
      }
      // Reached only when all 10 tries threw IOException.
      if (tries >= 10) {
        Console.WriteLine("SafeFileWriter {0} Dispose: failed with {1}", path, WriterException);
        MessageBox.Show(string.Format("Unrecoverable write error: {0} {1}", path, WriterException));
      }
    }
  }
}
