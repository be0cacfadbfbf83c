/*
 * Lets the user gather .odex files from a chosen folder or from one pulled over ADB, then deodexes
 * them in parallel and rebuilds each matching .apk or .jar with a new classes.dex in the output
 * folder. Start validates the inputs and awaits ProcessingLoop on a thread-pool thread. The loop
 * hands each queued file to its own task, at most MaxTasks at a time, and each task runs
 * DeodexSingleFile. The tasks share the counters, RunningTasks and LogText: counters change
 * through Interlocked, while the log and the task list are guarded by _locker. Every property
 * setter raises PropertyChanged so the XAML bindings follow progress, and Cancel only sets a flag
 * that the loop polls.
 */
using LogFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using ToolWrapper;
using Utilities;

namespace SharedElements.Deodexer
{
  /// <summary>
  /// Interaction logic for DeodexWindow.xaml
  /// </summary>
  public partial class DeodexWindow : Window, INotifyPropertyChanged
  {
    #region Constructors

    public DeodexWindow()
    {
      // Set default values
      SelectedOdexFiles = new ThreadSafeObservableCollection<string>();
      // Must exist before the first Log call below, because Log locks on it.
      _locker = new object();
      APILevel = APILevel.Android6;
      MaxTasks = TaskNumber.Four;
      RemoveSuccessfulFilesFromList = true;
      OpenOutputFolderWhenDone = true;
      StatusText = "Ready!";

      // Initialize UI
      InitializeComponent();

      // Init help text
      Log("Please select your input folder, the framework folder and a place where to save the deodexed files.");
      Log("You can also adjust the API level and the number of threads to be used (set the number of threads to your CPU core count for optimal performance).");
      Log("The option to automatically remove successful files comes in handy when only some files fail due to (for example) bad settings, you can simply try again with different options.");
      Log("");
    }

    #endregion

    #region Properties

    /// <summary>
    /// Like every property here, the setter raises PropertyChanged on each assignment, even when
    /// the value is unchanged.
    /// </summary>
    public string StatusText
    {
      get { return _StatusText; }
      set
      {
        _StatusText = value;
        PropertyChange();
      }
    }

    public string LastLogText
    {
      get { return _LastLogText; }
      set
      {
        _LastLogText = value;
        PropertyChange();
      }
    }

    /// <summary>
    /// A fraction from 0 to 1 that the tasks set as (successful + failed) / overall; ProcessingLoop
    /// sets it to 1 at the end.
    /// </summary>
    public float ProgressValue
    {
      get { return _ProgressValue; }
      set
      {
        _ProgressValue = value;
        PropertyChange();
      }
    }

    /// <summary>
    /// Tasks remove successful files from this list while holding a lock on the collection itself.
    /// </summary>
    public ThreadSafeObservableCollection<string> SelectedOdexFiles
    {
      get { return _SelectedOdexFiles; }
      set
      {
        _SelectedOdexFiles = value;
        PropertyChange();
      }
    }

    /// <summary>
    /// Set only by the select and pull handlers, each of which then rescans it for .odex files.
    /// </summary>
    public string InputFolder
    {
      get { return _InputFolder; }
      private set
      {
        _InputFolder = value;
        PropertyChange();
      }
    }

    public string FrameworkFolder
    {
      get { return _FrameworkFolder; }
      set
      {
        _FrameworkFolder = value;
        PropertyChange();
      }
    }

    public string OutputFolder
    {
      get { return _OutputFolder; }
      set
      {
        _OutputFolder = value;
        PropertyChange();
      }
    }

    public APILevel APILevel
    {
      get { return _APILevel; }
      set
      {
        _APILevel = value;
        PropertyChange();
      }
    }

    public string LogText
    {
      get { return _LogText; }
      set
      {
        _LogText = value;
        PropertyChange();
      }
    }

    public bool IsRunning
    {
      get { return _IsRunning; }
      set
      {
        _IsRunning = value;
        PropertyChange();
      }
    }

    /// <summary>
    /// Cast to int, this is the cap on RunningTasks.Count that ProcessingLoop checks before
    /// starting another task.
    /// </summary>
    public TaskNumber MaxTasks
    {
      get { return _MaxTasks; }
      set
      {
        _MaxTasks = value;
        PropertyChange();
      }
    }

    /// <summary>
    /// Starts as true in the constructor; the check box writes the user's choice back here.
    /// </summary>
    public bool RemoveSuccessfulFilesFromList
    {
      get { return _RemoveSuccessfulFilesFromList; }
      set
      {
        _RemoveSuccessfulFilesFromList = value;
        PropertyChange();
      }
    }

    public bool OpenOutputFolderWhenDone
    {
      get { return _OpenOutputFolderWhenDone; }
      set
      {
        _OpenOutputFolderWhenDone = value;
        PropertyChange();
      }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Guards the read-modify-write appends to LogText and the adds and removes on RunningTasks,
    /// which happen on several threads.
    /// </summary>
    private readonly object _locker;
    /// <summary>
    /// Set by Cancel on the UI thread and read by ProcessingLoop before each dispatch; the loop
    /// clears it after stopping.
    /// </summary>
    private bool CancellationPending;
    /// <summary>
    /// These counters are reset at the start of each run and incremented with Interlocked by the
    /// concurrent tasks.
    /// </summary>
    private volatile int SuccessfulFiles;
    private volatile int FailedFiles;
    private volatile int OverallFiles;
    /// <summary>
    /// A new list is created for each run; the loop adds tasks to it and each task's continuation
    /// removes that task.
    /// </summary>
    private volatile List<Task> RunningTasks;

    private APILevel _APILevel;
    private string _FrameworkFolder;
    private bool _IsRunning;
    private string _LastLogText;
    private string _LogText;
    private TaskNumber _MaxTasks;
    private string _OutputFolder;
    private float _ProgressValue;
    private ThreadSafeObservableCollection<string> _SelectedOdexFiles;
    private string _StatusText;
    private string _InputFolder;
    private bool _RemoveSuccessfulFilesFromList;
    private bool _OpenOutputFolderWhenDone;
    /// <summary>
    /// Once the user picks an output folder, choosing an input folder no longer replaces
    /// OutputFolder with input\output.
    /// </summary>
    private bool HasUserSelectedOutputPath;

    #endregion

    #region EventHandlers

    private void btnClearAllFiles_Click(object sender, RoutedEventArgs e)
    {
      SelectedOdexFiles.Clear();
    }

    private void btnRemoveSelectedFiles_Click(object sender, RoutedEventArgs e)
    {
      // Copying first means the loop below doesn't enumerate SelectedItems, which changes as items
      // leave the bound list.
      var selectedItems = new object[lbxSelectedFiles.SelectedItems.Count];
      lbxSelectedFiles.SelectedItems.CopyTo(selectedItems, 0);
      var files = selectedItems.ToList();
      // Happens if selected is empty
      if (files.Count == 0)
      {
        return;
      }

      foreach (var file in files)
      {
        // Items that aren't strings, and empty strings, are skipped.
        var filePath = file as string;
        if (string.IsNullOrEmpty(filePath) == false)
        {
          if (SelectedOdexFiles.Contains(filePath))
          {
            SelectedOdexFiles.Remove(filePath);
          }
        }
      }
    }

    private void btnSelectFrameworkFolder_Click(object sender, RoutedEventArgs e)
    {
      var result = FileSystem.ShowFolderBrowserDialog("Please select the framework folder.");
      if (result.Result)
      {
        FrameworkFolder = result.Path;
      }
    }

    private void btnSelectOutputFolder_Click(object sender, RoutedEventArgs e)
    {
      var result = FileSystem.ShowFolderBrowserDialog("Please select the output folder.");
      if (result.Result)
      {
        OutputFolder = result.Path;
        HasUserSelectedOutputPath = true;
      }
    }

    /// <summary>
    /// Pulls the entered device path into a new random temporary folder; if the pull fails,
    /// FrameworkFolder is left unchanged.
    /// </summary>
    private void btnPullFrameworks_Click(object sender, RoutedEventArgs e)
    {
      var input = InputBoxWindow.RequestInput("Please enter the desired pull path for your framework files.", "/system/framework/");
      var path = FileSystem.GetRandomTmpFolder(6);
      Directory.CreateDirectory(path);
      var result = ADBTool.Pull(input, path);
      if (result == false)
      {
        ModernAlertWindow.ShowDialog("Pulling framework files failed!", "Error");
        return;
      }
      FrameworkFolder = path;
    }

    private void btnSelectInputFolder_Click(object sender, RoutedEventArgs e)
    {
      // Cancelling the dialog leaves every setting as it was.
      var result = FileSystem.ShowFolderBrowserDialog("Please select the folder containing your odex files.");
      if (result.Result == false)
      {
        return;
      }
      InputFolder = result.Path;
      if (HasUserSelectedOutputPath == false)
      {
        OutputFolder = Path.Combine(InputFolder, "output");
      }
      SearchForInputFiles();
    }

    /// <summary>
    /// Replaces the list with the .odex files directly inside InputFolder, without searching
    /// subfolders; any exception is shown in a dialog.
    /// </summary>
    private void SearchForInputFiles()
    {
      try
      {
        var odexFiles = Directory.EnumerateFiles(InputFolder, "*.odex");
        SelectedOdexFiles.Clear();
        foreach (var file in odexFiles)
        {
          SelectedOdexFiles.Add(file);
        }
      }
      catch (Exception e)
      {
        ModernAlertWindow.ShowDialog("Searching for input files failed! Exception: " + e.Message, "Error");
        return;
      }
    }

    /// <summary>
    /// Unlike selecting a folder, pulling over ADB does not change OutputFolder.
    /// </summary>
    private void btnPullInput_Click(object sender, RoutedEventArgs e)
    {
      var input = InputBoxWindow.RequestInput("Please enter the desired pull path for your odex files.", "/system/app/");
      var path = FileSystem.GetRandomTmpFolder(6);
      Directory.CreateDirectory(path);
      var result = ADBTool.Pull(input, path);
      if (result == false)
      {
        ModernAlertWindow.ShowDialog("Pulling input files failed!", "Error");
        return;
      }
      InputFolder = path;
      SearchForInputFiles();
    }

    /// <summary>
    /// The checks run in order and the first one that fails stops the start with a dialog.
    /// ProcessingLoop then runs on a pool thread and is awaited, which keeps the UI thread free
    /// while it polls and waits.
    /// </summary>
    private async void btnStart_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(InputFolder))
      {
        ModernAlertWindow.ShowDialog("Please select an input folder first!", "Missing data");
        return;
      }
      if (SelectedOdexFiles.Count < 1)
      {
        ModernAlertWindow.ShowDialog("Please make sure your input folder actually contains odex files!", "Missing data");
        return;
      }
      if (string.IsNullOrEmpty(FrameworkFolder))
      {
        ModernAlertWindow.ShowDialog("Please select a framework folder first!", "Missing data");
        return;
      }
      if (string.IsNullOrEmpty(OutputFolder))
      {
        ModernAlertWindow.ShowDialog("Please select an output folder first!", "Missing data");
        return;
      }
      // Clear logger
      LogText = "";
      try
      {
        if (Directory.Exists(OutputFolder) == false)
        {
          Log("Output directory is not existing yet, creating it...");
          Directory.CreateDirectory(OutputFolder);
        }
      }
      catch (Exception ex)
      {
        Log("Creating output directory failed! Aborting! Exception: " + ex.Message);
        ModernAlertWindow.ShowDialog("Creating output directory failed, exception: " + ex.Message, "Error");
        return;
      }

      // And... go!
      await Task.Run(ProcessingLoop);
    }

    /// <summary>
    /// Scrolls the log box to the end on each change, so the newest line stays visible.
    /// </summary>
    private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      var textBox = sender as TextBox;
      if (textBox == null)
      {
        return;
      }
      textBox.ScrollToEnd();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Deodexes into a temporary folder, assembles classes.dex from it, then writes a copy of the
    /// matching package with that classes.dex to the output folder. Each failed step logs, counts
    /// one failure and returns false; the tasks share the counters, so they count atomically.
    /// </summary>
    private bool DeodexSingleFile(string odexFile, int api)
    {
      Log($"Deodexing file: '{odexFile}'");
      // Each file gets its own randomly named temporary folder, so concurrent tasks never share
      // intermediate output.
      var tmpFolder = Path.Combine(Path.GetTempPath(), FileSystem.GetRandomName(10));
      Directory.CreateDirectory(tmpFolder);
      var deodexResult = SmaliTool.Deodex(odexFile, FrameworkFolder, api, tmpFolder, false);
      if (deodexResult.Succeeded == false)
      {
        Log("Deodexing failed! File: " + odexFile);
        foreach (var message in deodexResult.Messages)
        {
          Log(message);
        }
        Interlocked.Increment(ref FailedFiles);
        return false;
      }
      // The assembled classes.dex is written inside the same temporary folder.
      var classesDex = Path.Combine(tmpFolder, "classes.dex");
      var smaliResult = SmaliTool.Smali(tmpFolder, api, classesDex, "", false);
      if (smaliResult.Succeeded == false)
      {
        Log("Smaliing failed! File: " + odexFile);
        foreach (var message in smaliResult.Messages)
        {
          Log(message);
        }
        Interlocked.Increment(ref FailedFiles);
        return false;
      }
      // The package is looked for next to the odex file: C:\in\Foo.odex tries C:\in\Foo.apk, then
      // C:\in\Foo.jar.
      var zip = Path.ChangeExtension(odexFile, ".apk");
      if (File.Exists(zip) == false)
      {
        zip = Path.ChangeExtension(odexFile, ".jar");
        if (File.Exists(zip) == false)
        {
          Log("Building binary failed, can't find target! File: " + odexFile);
          Interlocked.Increment(ref FailedFiles);
          return false;
        }
      }
      // The output keeps the package's file name, for example C:\out\Foo.apk. If deleting an
      // existing copy fails, that is only logged and the save below still runs.
      var output = Path.Combine(OutputFolder, Path.GetFileName(zip));
      if (File.Exists(output))
      {
        try
        {
          File.Delete(output);
        }
        catch (Exception e)
        {
          Log("Deleting existing output file failed, exception: " + e.Message);
        }
      }
      try
      {
        // Saving to a different path leaves the package in the input folder unchanged; the new
        // classes.dex goes to the archive root, replacing any existing root entry.
        using (var zipFile = new ZipFile(zip))
        {
          if (zipFile.ContainsEntry(Path.GetFileName(classesDex)))
          {
            zipFile.RemoveEntry(Path.GetFileName(classesDex));
          }
          zipFile.AddFile(classesDex, "");
          zipFile.Save(output);
        }
      }
      catch (Exception e)
      {
        Log("Building binary failed! File: " + odexFile + ", exception: " + e.Message);
        Interlocked.Increment(ref FailedFiles);
        return false;
      }
      try
      {
        // Cleanup failures are only logged, and the file still counts as successful.
        Directory.Delete(tmpFolder, true);
      }
      catch (Exception e)
      {
        Log("Deleting tmp folder failed, exception: " + e.Message);
      }
      Interlocked.Increment(ref SuccessfulFiles);
      UpdateStatusText();
      GC.Collect();
      return true;
    }

    /// <summary>
    /// Only stops further files from being started; tasks that are already running finish.
    /// </summary>
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      CancellationPending = true;
    }

    #endregion

    #region Methods

    #region Helpers

    /// <summary>
    /// Reads the counters and RunningTasks.Count without taking the lock; both the loop and the
    /// tasks call it.
    /// </summary>
    private void UpdateStatusText()
    {
      StatusText = $"Overall: {OverallFiles}, successful: {SuccessfulFiles}, failed: {FailedFiles}, running: {RunningTasks.Count}";
    }

    /// <summary>
    /// Each entry is appended with a CRLF ending, and LastLogText holds only the newest entry.
    /// </summary>
    private void Log(string text)
    {
      lock (_locker)
      {
        LogText += text;
        LogText += "\r\n";
        LastLogText = text;
      }
    }

    #endregion

    /// <summary>
    /// Runs on a pool thread. Every 50 ms it starts at most one task, and only while fewer than
    /// MaxTasks are running. For example, with a limit of 4 and 10 files, it starts four tasks in
    /// the first four ticks, then one more each time a slot has freed at a tick. When the queue is
    /// empty or cancellation is requested, it waits for the remaining tasks and reports the totals.
    /// </summary>
    private void ProcessingLoop()
    {
      IsRunning = true;
      ProgressValue = 0;
      FailedFiles = 0;
      SuccessfulFiles = 0;
      OverallFiles = SelectedOdexFiles.Count;
      RunningTasks = new List<Task>();
      // A snapshot queue, so removals from SelectedOdexFiles by finished tasks don't change which
      // files are still to be dispatched.
      var filesToProcess = new Queue<string>();
      foreach (var file in SelectedOdexFiles)
      {
        filesToProcess.Enqueue(file);
      }
      var perfToken = Logger.StartPerformanceLogger();
      while (filesToProcess.Count > 0 && CancellationPending == false)
      {
        if (RunningTasks.Count < (int)MaxTasks)
        {
          var file = filesToProcess.Dequeue();
          // The task is created unstarted, so it is already in RunningTasks and has its
          // continuation attached before it can run.
          var task = new Task(() =>
          {
            var result = DeodexSingleFile(file, (int)APILevel);
            // OverallFiles is at least 1, because Start requires a file. For example, 5 successful
            // plus 1 failed out of 12 gives 0.5.
            ProgressValue = (float)(SuccessfulFiles + FailedFiles) / OverallFiles;
            // Failed files stay in the list, so they can be retried with other settings.
            if (result && RemoveSuccessfulFilesFromList)
            {
              lock (SelectedOdexFiles)
              {
                SelectedOdexFiles.Remove(file);
              }
            }
          });
          // The continuation runs after the task ends, removes it from RunningTasks and disposes
          // it under the lock, which frees a slot for the loop.
          task.ContinueWith((t) =>
          {
            lock (_locker)
            {
              RunningTasks.Remove(t);
              t.Dispose();
            }
            UpdateStatusText();
          });
          // Added under the lock because a continuation on another thread may be removing a task
          // at the same time.
          lock (_locker)
          {
            RunningTasks.Add(task);
          }
          task.Start();
          UpdateStatusText();
        }
        // Wait 50ms
        Thread.Sleep(50);
      }
      // Files still in the queue are dropped, and the flag is cleared so that the next run starts
      // normally.
      if (CancellationPending)
      {
        Log("Cancelling deodexing, waiting for already running processes to finish...");
        CancellationPending = false;
      }
      Task[] toWait;
      // The snapshot is taken under the lock, but WaitAll runs outside it; the tasks call Log,
      // which needs _locker, so waiting while holding the lock would stall them.
      lock (_locker)
      {
        toWait = RunningTasks.ToArray();
      }
      Task.WaitAll(toWait);
      ProgressValue = 1;
      UpdateStatusText();
      Log("\r\n");
      Log($"Finished deodexing. Successful files: {SuccessfulFiles}, failed files: {FailedFiles}.");
      Log($"Elapsed time: {Logger.GetElapsed(perfToken)/1000}s");
      Logger.DeletePerformanceToken(perfToken);
      // Process.Start with a folder path opens it in the shell.
      if (OpenOutputFolderWhenDone)
      {
        Process.Start(OutputFolder);
      }
      UpdateStatusText();
      IsRunning = false;
    }

    /// <summary>
    /// Public, so that code outside the window can append these help lines to the log.
    /// </summary>
    public void LogStandaloneHelpText()
    {
      Log(
        "In case you didn't notice yet, ADT has a second window in the background which contains a more detailed log.");
      Log("If something goes wrong, you can have a look there for more in detail information.");
      Log("");
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling setter's name, for example "StatusText". The event is
    /// raised on whichever thread sets the property, including the pool threads that set
    /// ProgressValue and StatusText.
    /// </summary>
    private void PropertyChange([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
