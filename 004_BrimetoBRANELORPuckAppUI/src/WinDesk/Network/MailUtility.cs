/*
 * Writes a MailMessage to a file in the same MIME form the mail stack sends. It does this through
 * reflection on non-public System.Net.Mail members: it builds a MailWriter over the file stream,
 * calls MailMessage.Send into that writer, then calls the writer's Close. An optional
 * unsent-header line is written first.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Network
{
  public static class MailUtility
  {
    // Saves the given System.Net.Mail.MailMessage to a file.
    public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
    {
      // FileMode.Create overwrites any existing file of that name; the using block closes the
      // stream after the writer is closed.
      using (var filestream = File.Open(filename, FileMode.Create))
      {
        var binaryWriter = new BinaryWriter(filestream);
        // These bytes go onto the stream before MailWriter writes anything, so they become the
        // file's first header line.
        if (addUnsentHeader)
          binaryWriter.Write(Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));

        // To invoke the MailWriter constructor:
        var fileWriter = typeof(SmtpClient).Assembly.GetType("System.Net.Mail.MailWriter")
          .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
            null,
            new[] { typeof(Stream) },
            null).Invoke(new object[] { filestream });

        // To invoke the non-public Send method:
        typeof(MailMessage).GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(message, BindingFlags.NonPublic | BindingFlags.Instance, null,
            new[] { fileWriter, true, true, }, null);

        // To invoke Close:
        fileWriter.GetType().GetMethod("Close", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(fileWriter, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { }, null);
      }
    }
  }
}
