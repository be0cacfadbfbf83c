using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using SharedElements.Annotations;

namespace SharedElements.DeviceScreenshot
{
    /// <summary>
    /// A view model which contains informations about one screenshot.
    /// </summary>
    public class ScreenshotViewModel : INotifyPropertyChanged
    {
        private string _Path;
        /// <summary>
        /// Gets the path to the screenshot.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path
        {
            get { return _Path; }
            private set
            {
                _Path = value;
                OnPropertyChanged();
            }
        }

        private BitmapImage _Image;
        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public BitmapImage Image
        {
            get { return _Image; }
            private set
            {
                _Image = value;
                OnPropertyChanged();
            }
        }

        private string _Name;
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return _Name; }
            private set
            {
                _Name = value;
                OnPropertyChanged();
            }
        }
        private byte[] DataBytes;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenshotViewModel"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="data">The data.</param>
        public ScreenshotViewModel(string path, byte[] data)
        {
            // The bytes are kept so that SaveToDisk writes exactly what the image was decoded
            // from.
            DataBytes = data;
            Image = CreateImageFromData(DataBytes);
            Path = path;
            Name = System.IO.Path.GetFileName(Path);

            // Creating an instance writes the file, and File.WriteAllBytes overwrites any existing
            // file at that path.
            SaveToDisk();
        }

        /// <summary>
        /// Deletes the screenshot.
        /// </summary>
        public void DeleteScreenshot()
        {
            // A missing file is ignored, so deleting still succeeds when the file was removed
            // elsewhere.
            if (!File.Exists(Path)) return;
            File.Delete(Path);
        }

        /// <summary>
        /// Replaces the screenshot.
        /// </summary>
        /// <param name="data">The data.</param>
        public void ReplaceScreenshot(byte[] data)
        {
            // The path stays the same, so the old file content is overwritten.
            DataBytes = data;
            Image = CreateImageFromData(DataBytes);
            SaveToDisk();
        }

        /// <summary>
        /// The stream is not disposed: with the default cache option the image may still read from
        /// it after EndInit.
        /// </summary>
        private BitmapImage CreateImageFromData(byte[] data)
        {
            MemoryStream memoryStream = new MemoryStream(data);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memoryStream;
            bitmapImage.EndInit();

            return bitmapImage;
        }

        /// <summary>
        /// Saves to disk.
        /// </summary>
        private void SaveToDisk()
        {
            // The containing folder must already exist; the window creates it before a new
            // screenshot.
            File.WriteAllBytes(Path, DataBytes);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The list box shows this, so entries appear by file name.
            return Name;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
