using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Java.IO;
using SecureDrive.BL.Manager;
using SecureDrive.Droid;
using SecureDrive.Model.FileList;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(MyServiceBinder))]
namespace SecureDrive.Droid
{
    /// <summary>
    /// Started service that runs the BLManager operation queue and saves it to OperationList.dat,
    /// so work resumes after a restart.
    /// </summary>
    [Service]
    [IntentFilter(new String[] { "SecureDrive.Droid.BackgroundService" })]
    public class BackgroundService : Service
    {
        IBinder mBinder;
        bool isThreadInExecution;

        public override void OnCreate()
        {
            base.OnCreate();
        }

        //We must return a value from this method, this value tells the OS what our intentions are with this service
        //http://developer.android.com/reference/android/app/Service.html
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {

            //If service was stopped before app is closed, we retrieve remeaning operation list from file system
            System.String filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "OperationList.dat");
            // The saved queue exists only if the service was stopped mid-run. Its presence
            // restarts processing.
            if (System.IO.File.Exists(filePath))
            {
                System.String serializedOpList = System.IO.File.ReadAllText(filePath);
                BLManager.Instance.Deserialize(serializedOpList);
                // The restored queue is deleted once read, so a later start does not run it again;
                // a run stopped midway saves what is left again (OnDestroy, StopAndSerialize).
                System.IO.File.Delete(filePath);

                MessagingCenter.Send(this, "StartOperation");
                DoWork();
            }

            //We call StartServiceInForeground only when processing files

            return Android.App.StartCommandResult.Sticky;
        }


        void StartServiceInForeground()
        {
            var notification = new Android.App.Notification(Resource.Drawable.icon, "SecureDrive");
            var pending = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
            notification.SetLatestEventInfo(this, "SecureDrive", "Operazioni in corso...", pending);
            // Foreground mode with notification id 64 keeps the process alive while the queue
            // runs.
            StartForeground(64, notification);
        }

        public override IBinder OnBind(Intent intent)
        {
            mBinder = new MyServiceBinder(this);
            return mBinder;
        }

        /// <summary>
        /// This method serializes processing files log in the application storage
        /// </summary>
        public void SerializeOperationList()
        {
            var dirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (!System.IO.Directory.Exists(dirPath))
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }

            var filePath = System.IO.Path.Combine(dirPath, "OperationList.dat");
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            System.IO.File.WriteAllText(filePath, BLManager.Instance.Serialize());
        }

        public override void OnDestroy()
        {
            // Saves only when a run is in progress, so the queue isn't written when idle.
            if(isThreadInExecution)
                SerializeOperationList();
            base.OnDestroy();
        }

        public void DoWork()
        {
            // The flag stops a second worker from starting while one is running. It is cleared
            // through the main thread, so a quick second call may still be skipped.
            if (!isThreadInExecution)
            {
                //If a task is in execution I want to close the service from notification bar
                StartServiceInForeground();

                isThreadInExecution = true;
                System.Threading.Tasks.Task.Run(() => {
                    try
                    {
                        BLManager.Instance.OperationList.ProcessQueue();

                        // Any recorded error sends ExceptionOperation instead of StopOperation,
                        // even if the queue finished.
                        if (BLManager.Instance.OperationList.Errors != null && BLManager.Instance.OperationList.Errors.Count > 0)
                        {
                            MessagingCenter.Send(this, "ExceptionOperation");
                        }
                        else
                        {
                            MessagingCenter.Send(this, "StopOperation");
                        }
                    }
                    catch {
                        MessagingCenter.Send(this, "ExceptionOperation");
                    }
                    finally
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            this.isThreadInExecution = false;
                        });
                        // Drops foreground mode and its notification on success, error or
                        // exception.
                        StopForeground(true);
                    }
                });
            }
        }
    }

    //Custom binder that connects with actual service that will process file operated
    public class MyServiceBinder : Binder, IBackgroundService
    {
        BackgroundService bound;
        // DependencyService keeps one instance: the service is read from MainActivity's binder when it was not connected yet at creation.
        BackgroundService service { get { return bound ?? MainActivity.Instance?.myServiceBinder?.bound; } set { bound = value; } }

        //Called from Dependency injection
        public MyServiceBinder()
        {
            if (MainActivity.Instance != null && MainActivity.Instance.myServiceBinder != null)
            {
                service = MainActivity.Instance.myServiceBinder.GetService();
            }
        }

        //Called from backgroundServiceClass
        public MyServiceBinder(BackgroundService service)
        {
            this.service = service;
        }

        public BackgroundService GetService()
        {
            return service;
        }

        public void ProcessQueue()
        {
            MessagingCenter.Send(service, "StartOperation");
            service.DoWork();
        }
        
        /// <summary>
        /// This method stops the current service and serializes the remaining operation list for later restore
        /// </summary>
        public void StopAndSerialize()
        {
            if (service != null)
            {
                service.StopForeground(true);
                service.SerializeOperationList();
            }
        }
    }
}
