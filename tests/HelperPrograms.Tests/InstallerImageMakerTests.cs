using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class InstallerImageMakerTests
{
    [Fact]
    public void ScalesTheOriginalToTheScreensDpi()
    {
        string folder = TestFolders.Fresh("image");
        using (Bitmap original = new Bitmap(200, 100))
        {
            original.Save(Path.Combine(folder, "OriginalLeft.png"), ImageFormat.Png);
        }
        string working = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            Assembly.Load("InstallerImageMaker").GetType("InstallerImageMaker.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }
        finally
        {
            Directory.SetCurrentDirectory(working);
        }
        using (Bitmap left = new Bitmap(Path.Combine(folder, "Left.bmp")))
        {
            float scale;
            using (Control control = new Control())
            using (Graphics screen = control.CreateGraphics())
            {
                scale = screen.DpiX / 96;
            }
            Assert.Equal((int)(345 * scale), left.Height);
            Assert.Equal((int)(345 * scale * 2), left.Width);
        }
    }
}
