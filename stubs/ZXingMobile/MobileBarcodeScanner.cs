// Stand-in for ZXing.Net.Mobile's camera scanner (ZXing.Mobile.MobileBarcodeScanner, the Android
// form built with a Context). There is no camera: the stand-in device says what the camera reads,
// and Scan() hands that text back as a real ZXing.Result (ZXing.Net package).
//
// Device-facing hooks (static):
//   bool MobileBarcodeScanner.CameraReads(string text)
//       The camera reads `text` (the device's `scan TEXT`). A Scan() that is waiting completes with
//       a Result of that text (format CODE_128) and true is returned; with no Scan() waiting the text
//       is kept, the next Scan() gets it at once, and false is returned. A later call replaces a
//       kept text.
//   bool MobileBarcodeScanner.CancelScan()
//       Back on the camera screen: a waiting Scan() completes with null (as the real scanner does
//       when cancelled). True if one was waiting.
//   bool MobileBarcodeScanner.IsScanning
//       A Scan() is waiting, i.e. the camera screen is open.
// A waiting Scan() completes on the hook's thread (continuations of an await go back to the
// context the app awaited on, as usual).
using System;
using System.Threading.Tasks;
using Android.Content;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        const string LogTag = "ZXing.Mobile";
        static readonly object gate = new object();
        static TaskCompletionSource<Result> waiting;
        static string kept;

        readonly Context context;

        public MobileBarcodeScanner(Context context)
        {
            this.context = context;
        }

        /// <summary>Opens the camera and completes with what it reads, or null when cancelled.</summary>
        public Task<Result> Scan()
        {
            TaskCompletionSource<Result> replaced, scan;
            lock (gate)
            {
                if (kept != null)
                {
                    var text = kept;
                    kept = null;
                    Android.Util.Log.Info(LogTag, "Camera read \"" + text + "\"");
                    return Task.FromResult(Read(text));
                }
                // One camera screen at a time: a new scan closes one still open.
                replaced = waiting;
                waiting = scan = new TaskCompletionSource<Result>();
                Android.Util.Log.Info(LogTag, "Camera open for " + (context == null ? "?" : context.GetType().Name));
            }
            replaced?.TrySetResult(null);
            return scan.Task;
        }

        public static bool IsScanning
        {
            get { lock (gate) return waiting != null; }
        }

        public static bool CameraReads(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            TaskCompletionSource<Result> scan;
            lock (gate)
            {
                scan = waiting;
                waiting = null;
                if (scan == null)
                {
                    kept = text;
                    return false;
                }
            }
            Android.Util.Log.Info(LogTag, "Camera read \"" + text + "\"");
            scan.TrySetResult(Read(text));
            return true;
        }

        public static bool CancelScan()
        {
            TaskCompletionSource<Result> scan;
            lock (gate)
            {
                scan = waiting;
                waiting = null;
            }
            if (scan == null)
                return false;
            Android.Util.Log.Info(LogTag, "Scan cancelled");
            scan.TrySetResult(null);
            return true;
        }

        static Result Read(string text)
        {
            return new Result(text, null, null, BarcodeFormat.CODE_128);
        }
    }
}
