/*
 * Installs the application: on load, an existing app-data folder is treated as a repair, so its
 * Debug contents are cleared except UserSystem. Either way, four embedded tutorial videos are
 * written into the folder, status messages start, and the zip is downloaded into Downloads. When
 * the download completes, a BackgroundWorker extracts the zip into the folder. On success a Start
 * Menu shortcut is created, the extracted exe is launched, and the zip and videos are deleted.
 * ResourcesImage must be set by StartDoing before any video loads, and the field i selects the
 * tutorial page.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.IO.Compression;
using IWshRuntimeLibrary;
using System.Runtime.InteropServices;
using File = System.IO.File;

namespace Installer20210304
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        string local;
        Uri u = new Uri("http://installer-host.example/workfolder/webyasan/webyasan.zip");
        /// <summary>
        /// Download target; ExtractZip reads it and DeleteCache removes it after the app is
        /// launched.
        /// </summary>
        string CacheLocation = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Downloads\\WebyaCompiled.zip";

        /// <summary>
        /// Created lazily in RunDownload so its handlers are attached only once.
        /// </summary>
        WebClient downloadClient;

        /// <summary>
        /// Runs ExtractZip off the UI thread so the window stays responsive during extraction.
        /// </summary>
        BackgroundWorker BackWork = new BackgroundWorker();

        string AppFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan";
        /// <summary>
        /// Folder holding t1.mp4 to t4.mp4. It is null until StartDoing assigns AppFolder, so
        /// LoadVideo and DeleteCache depend on StartDoing having run.
        /// </summary>
        string ResourcesImage;

        public MainWindow()
        {
           
            
            InitializeComponent();


        }

       


        /// <summary>
        /// Status text changes over about 5.9 seconds before the tutorial starts. Because callers
        /// do not await it, the download runs in parallel.
        /// </summary>
        private async void RunAnimation()
        {
            /*
             Installingからメッセージを与える
             */

            ProcessDetailDescription.Content = "アプリケーションをダウンロードしています...";
            ProcessDescription.Text = "ウェブ屋さんを準備しています";
            await Task.Delay(2000);
            ProcessDescription.Text = "オンライン状態を保持してください";
            await Task.Delay(2000);
            ProcessDescription.Text = "機能を紹介します";
            await Task.Delay(1900);


            // If installation finished during the delays, StartTutorial sees LoadPanel collapsed
            // and does nothing.
            StartTutorial();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            //アプリケーションファイルの事前存在確認
            if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan"))
            {
                // A repair clears old files first and then runs the same install steps as a fresh
                // install.
                Repair();
                return;
            }


            StartDoing();
        }

        private void StartDoing()
        {

            // CreateDirectory does nothing if the folder exists, so the repair path can reuse this
            // method.
            Directory.CreateDirectory(AppFolder);
            ResourcesImage = AppFolder;

            // WriteAllBytes overwrites any videos left from an earlier run.
            File.WriteAllBytes(ResourcesImage + "\\t1.mp4", Properties.Resources._1);
            File.WriteAllBytes(ResourcesImage + "\\t2.mp4", Properties.Resources._2);
            File.WriteAllBytes(ResourcesImage + "\\t3.mp4", Properties.Resources._3);
            File.WriteAllBytes(ResourcesImage + "\\t4.mp4", Properties.Resources._4);

            // RunAnimation returns at its first await, so RunDownload starts at once.
            RunAnimation();
            RunDownload();
        }

        private void OldDelete()
        {
       
            ProcessDescription.Text = "アップデート・修復の準備をしています";
            // With no Debug folder there is nothing to clear.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan\\Debug")) return;
            string[] files = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan\\Debug", "*", System.IO.SearchOption.TopDirectoryOnly);


            string[] folder = Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan\\Debug", "*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (string f in files)
            {
                // Each deletion is tried separately, so one locked file does not stop the rest.
                try
                {
                    File.Delete(f);
                }
                catch { }
            }

            foreach (string f in folder)
            {
                try
                {
                    // UserSystem is kept so it survives an update; the name must match exactly.
                    if (System.IO.Path.GetFileName(f) == "UserSystem") continue;
                    Directory.Delete(f, true);
                }
                catch { }
            }

        }
        private async void Repair()
        {

            OldDelete();
            StartDoing();
        }

        /// <summary>
        /// Does the same steps as StartDoing, with OldDelete after the videos are written. If a
        /// step throws synchronously, it shows the error message and closes.
        /// </summary>
        private async void TryDeleting()
        {
            try
            {
                Directory.CreateDirectory(AppFolder);
                ResourcesImage = AppFolder;

                File.WriteAllBytes(ResourcesImage + "\\t1.mp4", Properties.Resources._1);
                File.WriteAllBytes(ResourcesImage + "\\t2.mp4", Properties.Resources._2);
                File.WriteAllBytes(ResourcesImage + "\\t3.mp4", Properties.Resources._3);
                File.WriteAllBytes(ResourcesImage + "\\t4.mp4", Properties.Resources._4);
                OldDelete();
                RunAnimation();
                RunDownload();

            }
            catch
            {
                ProcessDescription.Text = "エラーが発生し、インストールが完了できませんでした。";
                await Task.Delay(2000);
                Close();
            }
       

        }

        private async void RunDownload()
        {


            // Only one WebClient is kept, so a repeated call does not attach duplicate handlers.
            if(downloadClient == null)
            {
                downloadClient = new WebClient();
                downloadClient.DownloadProgressChanged += downloadClient_DownloadProgressChanged;
                downloadClient.DownloadFileCompleted += downloadClient_DownloadFileCompleted;
            }

            // Returns immediately; progress and completion are reported through the two handlers.
            downloadClient.DownloadFileAsync(u, CacheLocation);
        }

        private void downloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progress.Value = e.ProgressPercentage;
        }

        void downloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download stops here, before extraction is attempted.
            if (e.Error != null || e.Cancelled)
            {
                CloseDueToError();
                return;
            }
            // The worker's handlers are subscribed here, when the first download completes.
            BackWork.DoWork += ExtractZip;
            BackWork.RunWorkerCompleted += Worker_RunWorkerCompleted;
            BackWork.RunWorkerAsync();
        }

        private void ExtractZip(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread, so UI changes go through Dispatcher.Invoke.
            this.Dispatcher.Invoke(() =>
            {
                progress.IsIndeterminate = true;
                ProcessDetailDescription.Content = "アプリケーションを展開しています...";
            });
    


            // Entry names are decoded as Shift_JIS. An exception here reaches
            // Worker_RunWorkerCompleted as e.Error instead of escaping the worker.
            ZipFile.ExtractToDirectory(CacheLocation, AppFolder, Encoding.GetEncoding("shift_jis"));

        }

        /// <summary>
        /// Extraction errors end in the error message; success moves on to the completion steps.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                CloseDueToError();
                return;
            }
            CloseWindow();
        }

        /// <summary>
        /// Shows the error text for two seconds, then closes the installer.
        /// </summary>
        private async void CloseDueToError()
        {
            ProcessDescription.Text = "エラーが発生し、インストールが完了できませんでした。";
            await Task.Delay(2000);
            Close();
        }

        /// <summary>
        /// The shortcut is created first, then the completion messages show for about 4.5 seconds
        /// before the app is launched and the temporary files are removed.
        /// </summary>
        private async void CloseWindow()
        {
            RegisterToStartMenu();

            ProcessDetailDescription.Content = "利用可能な状態になりました";


            LoadPanel.Visibility = Visibility.Collapsed;
            // Setting Close on the player stops the tutorial playback before its files are
            // deleted.
            MediaVideo.LoadedBehavior = MediaState.Close;
            await Task.Delay(1500);
            ProcessCompleted.Visibility = Visibility.Visible;
            await Task.Delay(1000);
            ProcessCompleted.Text = "ウェブ屋さんを起動します";
            await Task.Delay(1000);
            ProcessCompleted.Text = "このインストーラーは自動で終了します";
            await Task.Delay(1000);
            System.Diagnostics.Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan\\Debug\\WebYaSan.exe");
            DeleteCache();
         
        }


        /// <summary>
        /// Removes the downloaded zip and the four videos, then closes the installer.
        /// </summary>
        private void DeleteCache()
        {
            File.Delete(CacheLocation);
            File.Delete(ResourcesImage + "\\t1.mp4");
            File.Delete(ResourcesImage + "\\t2.mp4");
            File.Delete(ResourcesImage + "\\t3.mp4");
            File.Delete(ResourcesImage + "\\t4.mp4");
            Close();
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //スタートメニューに登録
        private void RegisterToStartMenu()
        {
 
            // Shortcut path in the current user's Start Menu; Save writes the .lnk at this path.
            string startmenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)+"\\ウェブ屋さん.lnk";
            string appli = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebYaSan\\Debug\\WebYaSan.exe";
            // WshShell is a COM object, released together with the shortcut at the end of this
            // method.
            var shell = new WshShell();


            // ショートカット作成
            var lnk = (IWshShortcut)shell.CreateShortcut(startmenu);

            // 対象のプログラムを指定する
            lnk.TargetPath = appli;

            // 対象のプログラムの実行形態を最大化にする
            lnk.WindowStyle = 3;

            // 説明
            lnk.Description = "ウェブ屋さん";

            // ショートカットファイルを作成する
            lnk.Save();



            // COM オブジェクトの参照カウントを解放する
            // ( 解放しないとアプリケーションを終了するまで参照カウントが解放されず、リソースが解放されない )
            Marshal.FinalReleaseComObject(lnk);
            Marshal.FinalReleaseComObject(shell);
        }

        /// <summary>
        /// Stops and hides the player before any tutorial loads; exceptions from setting Source are
        /// ignored.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                MediaVideo.LoadedBehavior = MediaState.Stop;
                MediaVideo.Visibility = Visibility.Hidden;
                MediaVideo.Source = new Uri(ResourcesImage);
            }
            catch { }
        }


        // チュートリアル

        int i = 1;

        /// <summary>
        /// Shows the page held in i, which starts at 1, unless installation has already completed.
        /// </summary>
        private async void StartTutorial()
        {
            if (LoadPanel.Visibility == Visibility.Collapsed) return;
            LoadVideo(i);
        }

        /// <summary>
        /// The Back button is hidden at page 1 by LoadVideo, which keeps i from going below 1.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            i--;
            LoadVideo(i);
        }

        /// <summary>
        /// The Forward button is hidden at page 4, which keeps i from going above 4.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            i++;
            LoadVideo(i);
        }

        /// <summary>
        /// The parameter shadows the field. For example, i = 4 sets the fourth title, hides
        /// Forward, shows Back and plays t4.mp4.
        /// </summary>
        private async void LoadVideo(int i)
        {
            switch (i)
            {
                case 1:
                    ProcessDescription.Text = "コーディング補助";
                    break;

                case 2:
                    ProcessDescription.Text = "シンタックスハイライト";
                    break;

                case 3:
                    ProcessDescription.Text = "リアルタイムビュー";
                    break;

                case 4:
                    ProcessDescription.Text = "ブラウザプレビュー";
                    break;
            }
            Forward.Visibility = Visibility.Visible;
            Back.Visibility = Visibility.Visible;

            if (i >= 4) { Forward.Visibility = Visibility.Collapsed; }
            if (i <= 1) { Back.Visibility = Visibility.Collapsed; }

            // The player stays hidden for one second while the new video starts.
            MediaVideo.Visibility = Visibility.Collapsed;
            MediaVideo.Source = new Uri(ResourcesImage+"\\t" + i + ".mp4");
            MediaVideo.Position = TimeSpan.Zero;
            // Play only takes effect when LoadedBehavior is Manual, so it is set just before the
            // call.
            MediaVideo.LoadedBehavior = MediaState.Manual;
            MediaVideo.Play();
            await Task.Delay(1000);
            MediaVideo.Visibility = Visibility.Visible;

        }
    }
}
