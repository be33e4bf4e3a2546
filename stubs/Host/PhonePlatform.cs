// The phone stand-in (stubs/Host): does on this machine what MainActivity and Android do for the app.
// This file: the platform that Xamarin.Forms.Forms.Init gives the app on a phone, i.e. the main (UI) thread
// with its message queue and timers, the device info, named font sizes, the system styles, and
// Application.Properties kept in a file under the phone's data folder (so a login survives a restart).

#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

#endregion

namespace GaltaDor.Host
{
    /// <summary>
    /// The phone's main (UI) thread: one thread that runs the queued work and the timers in order, as
    /// Android's main looper does. Awaits on it come back to it through <see cref="PhoneSynchronizationContext"/>.
    /// </summary>
    public sealed class PhoneMainThread
    {
        #region Fields

        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<PhoneTimer> _timers = new List<PhoneTimer>();
        private readonly Thread _thread;
        private int _operations;
        private bool _running;
        private bool _stopped;
        private DateTime _lastWork = DateTime.UtcNow;

        #endregion

        #region Events

        /// <summary>Raised on the main thread each time the queue has run empty.</summary>
        public event Action Drained;

        /// <summary>Raised on the main thread when queued work throws (Android's unhandled-exception hook).</summary>
        public event Action<Exception> UnhandledException;

        #endregion

        #region Constructors

        public PhoneMainThread()
        {
            SynchronizationContext = new PhoneSynchronizationContext(this);
            _thread = new Thread(Loop) { IsBackground = true, Name = "phone main thread" };
            _thread.Start();
        }

        #endregion

        #region Properties

        public PhoneSynchronizationContext SynchronizationContext { get; }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>Async void methods started on the main thread and not yet finished (a command still running).</summary>
        public int RunningOperations => Volatile.Read(ref _operations);

        #endregion

        #region Methods

        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_lock)
            {
                _timers.Add(new PhoneTimer { Interval = interval, Callback = callback, Due = DateTime.UtcNow + interval });
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
            {
                return function();
            }

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Nothing queued or running, no timer due within the quiet time, nothing posted for the quiet
        /// time, and no command still running unless it waits for the user.
        /// </summary>
        public bool IsIdle(TimeSpan quiet, bool waitingForUser)
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                if (_queue.Count > 0 || _running || now - _lastWork < quiet)
                {
                    return false;
                }
                if (_timers.Any(t => t.Due - now < quiet))
                {
                    return false;
                }
            }
            if (PhoneNetwork.RequestsInFlight > 0)
            {
                return false;
            }
            return RunningOperations == 0 || waitingForUser;
        }

        /// <summary>Ends the thread once the work queued so far has run.</summary>
        public void Stop()
        {
            Post(() => _stopped = true);
        }

        internal void OperationStarted() => Interlocked.Increment(ref _operations);

        internal void OperationCompleted() => Interlocked.Decrement(ref _operations);

        private void Loop()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);

            while (!_stopped)
            {
                Action next = null;
                PhoneTimer timer = null;

                lock (_lock)
                {
                    while (true)
                    {
                        if (_queue.Count > 0)
                        {
                            next = _queue.Dequeue();
                            break;
                        }
                        var now = DateTime.UtcNow;
                        timer = _timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                        if (timer != null)
                        {
                            _timers.Remove(timer);
                            break;
                        }
                        var wait = _timers.Count == 0 ? Timeout.InfiniteTimeSpan : _timers.Min(t => t.Due) - now;
                        Monitor.Wait(_lock, wait);
                    }
                    _running = true;
                }

                try
                {
                    if (next != null)
                    {
                        next();
                    }
                    else if (timer.Callback())
                    {
                        lock (_lock)
                        {
                            timer.Due = DateTime.UtcNow + timer.Interval;
                            _timers.Add(timer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnUnhandledException(ex);
                }

                bool drained;
                lock (_lock)
                {
                    drained = _queue.Count == 0;
                }

                // Still running while the drained hook builds and shows pages (a page's first build can outlast the quiet time).
                if (drained)
                {
                    try
                    {
                        Drained?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("phone: " + ex);
                    }
                }

                lock (_lock)
                {
                    _running = false;
                    _lastWork = DateTime.UtcNow;
                }
            }
        }

        private void OnUnhandledException(Exception ex)
        {
            try
            {
                if (UnhandledException != null)
                {
                    UnhandledException(ex);
                }
                else
                {
                    Console.Error.WriteLine("phone: unhandled exception: " + ex);
                }
            }
            catch (Exception inner)
            {
                Console.Error.WriteLine("phone: unhandled exception: " + ex + Environment.NewLine + inner);
            }
        }

        #endregion

        private sealed class PhoneTimer
        {
            public TimeSpan Interval;
            public Func<bool> Callback;
            public DateTime Due;
        }
    }

    /// <summary>The main thread's synchronization context: awaits resume on the main thread's queue.</summary>
    public sealed class PhoneSynchronizationContext : SynchronizationContext
    {
        private readonly PhoneMainThread _mainThread;

        public PhoneSynchronizationContext(PhoneMainThread mainThread)
        {
            _mainThread = mainThread;
        }

        public override void Post(SendOrPostCallback d, object state) => _mainThread.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => _mainThread.Invoke(() => d(state));

        public override void OperationStarted() => _mainThread.OperationStarted();

        public override void OperationCompleted() => _mainThread.OperationCompleted();

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>Counts the HTTP requests in flight, so that the phone knows when the app waits for its servers.</summary>
    public static class PhoneNetwork
    {
        private static int _inFlight;
        private static ActivityListener _listener;

        public static int RequestsInFlight => Volatile.Read(ref _inFlight);

        public static void Start()
        {
            if (_listener != null)
            {
                return;
            }
            _listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
                ActivityStarted = activity => Interlocked.Increment(ref _inFlight),
                ActivityStopped = activity => Interlocked.Decrement(ref _inFlight),
            };
            ActivitySource.AddActivityListener(_listener);
        }
    }

    /// <summary>What Xamarin.Forms asks of the platform (Android's AndroidPlatformServices).</summary>
    public sealed class PhonePlatformServices : IPlatformServices
    {
        #region Fields

        private readonly PhoneMainThread _mainThread;
        private readonly string _storeDirectory;
        private static readonly HttpClient _httpClient = new HttpClient();

        #endregion

        #region Constructors

        public PhonePlatformServices(PhoneMainThread mainThread, string storeDirectory)
        {
            _mainThread = mainThread;
            _storeDirectory = storeDirectory;
        }

        #endregion

        #region Properties

        /// <summary>Where the phone shows what Android would open (a URI) or say.</summary>
        public Action<string> Say { get; set; } = Console.WriteLine;

        /// <summary>Called when the app quits (Application.Quit).</summary>
        public Action Quit { get; set; }

        public bool IsInvokeRequired => !_mainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        #endregion

        #region Methods

        public void BeginInvokeOnMainThread(Action action) => _mainThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker(_mainThread);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Android's sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorageFile(_storeDirectory);

        public void OpenUriAction(Uri uri) => Say("[phone] would open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _mainThread.StartTimer(interval, callback);

        public void QuitApplication() => Quit?.Invoke();

        /// <summary>There are no native views to measure; every view is given the room it asks for.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var width = view.WidthRequest >= 0 ? view.WidthRequest : 0;
            var height = view.HeightRequest >= 0 ? view.HeightRequest : 0;
            return new SizeRequest(new Size(width, height));
        }

        #endregion
    }

    /// <summary>
    /// The animation clock. The phone runs with animations off (Android's "remove animations"), which
    /// Xamarin.Forms honours by finishing each animation at once when the ticker is not system-enabled.
    /// </summary>
    public sealed class PhoneTicker : Ticker
    {
        private readonly PhoneMainThread _mainThread;
        private bool _enabled;

        public PhoneTicker(PhoneMainThread mainThread)
        {
            _mainThread = mainThread;
        }

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            if (_enabled)
            {
                return;
            }
            _enabled = true;
            _mainThread.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (_enabled)
                {
                    SendSignals();
                }
                return _enabled;
            });
        }

        protected override void DisableTimer() => _enabled = false;
    }

    /// <summary>A 1080 x 2340 phone at 420 dpi, held upright (the activity is portrait only).</summary>
    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>The system styles (Device.Styles) that Android's resources provider gives.</summary>
    public sealed class PhoneSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>The app's private file store (Android's IsolatedStorage), a folder under the phone's data folder.</summary>
    public sealed class PhoneIsolatedStorageFile : IIsolatedStorageFile
    {
        private readonly string _root;

        public PhoneIsolatedStorageFile(string root)
        {
            _root = root;
            Directory.CreateDirectory(_root);
        }

        private string FullPath(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(FullPath(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
    }

    /// <summary>
    /// Application.Properties on disk, as Android's Deserializer keeps them: a DataContract dictionary in
    /// the file PropertyStore.forms of the app's private store (written as text XML here).
    /// </summary>
    public sealed class PhonePropertiesDeserializer : IDeserializer
    {
        private const string PropertyStoreFile = "PropertyStore.forms";
        private readonly string _path;

        public PhonePropertiesDeserializer(string storeDirectory)
        {
            _path = Path.Combine(storeDirectory, PropertyStoreFile);
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.FromResult(Read());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var copy = new Dictionary<string, object>(properties);
            lock (this)
            {
                if (!File.Exists(_path) && copy.Count == 0)
                {
                    return Task.CompletedTask;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var temporary = _path + ".tmp";
                using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write))
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
                {
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, copy);
                }
                File.Move(temporary, _path, true);
            }
            return Task.CompletedTask;
        }

        private IDictionary<string, object> Read()
        {
            lock (this)
            {
                if (!File.Exists(_path) || new FileInfo(_path).Length == 0)
                {
                    return null;
                }
                try
                {
                    using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read))
                    using (var reader = XmlReader.Create(stream))
                    {
                        return (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(reader);
                    }
                }
                catch (Exception ex)
                {
                    // Android's Deserializer also starts with empty properties when the file cannot be read.
                    Console.Error.WriteLine("phone: could not read " + _path + ": " + ex.Message);
                    return null;
                }
            }
        }
    }

    /// <summary>Forms.Init for this phone: installs the platform services above.</summary>
    public static class PhonePlatform
    {
        public static PhoneMainThread MainThread { get; private set; }

        public static PhonePlatformServices Services { get; private set; }

        /// <summary>The folder of the app's private files (Application.Properties, databases).</summary>
        public static string FilesDirectory { get; private set; }

        public static void Init(PhoneMainThread mainThread, string filesDirectory)
        {
            MainThread = mainThread;
            FilesDirectory = filesDirectory;
            Directory.CreateDirectory(filesDirectory);
            PhoneNetwork.Start();

            Services = new PhonePlatformServices(mainThread, filesDirectory);
            Device.PlatformServices = Services;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);

            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResourcesProvider());
            DependencyService.RegisterSingleton<IDeserializer>(new PhonePropertiesDeserializer(filesDirectory));

            // The app's assemblies are all loaded, as on the phone, before the registrar scans them for
            // [assembly: Dependency], [assembly: ExportEffect] and style sheet attributes.
            LoadReferencedAssemblies(Assembly.GetEntryAssembly() ?? typeof(PhonePlatform).Assembly, new HashSet<string>());
            Registrar.RegisterAll(new Type[0]);
        }

        // The folder of .NET's own assemblies, whose references need no loading.
        private static readonly string RuntimeEnvironment = Path.GetDirectoryName(typeof(object).Assembly.Location);

        private static void LoadReferencedAssemblies(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(name.FullName))
                {
                    continue;
                }
                try
                {
                    var referenced = Assembly.Load(name);
                    if (!referenced.Location.StartsWith(RuntimeEnvironment, StringComparison.Ordinal))
                    {
                        LoadReferencedAssemblies(referenced, seen);
                    }
                }
                catch (Exception)
                {
                    // A reference that only the compiler needed (facades) is not required at run time.
                }
            }
        }
    }
}
