// Stand-in for Acr.UserDialogs' UserDialogs (package Acr.UserDialogs): toasts and the loading indicator.
// Without a platform it keeps the state of the indicator and the toasts shown, and raises events a
// screen can print; Instance can be replaced like the real one.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public static TimeSpan DefaultDuration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = DefaultDuration;
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }
    }

    public interface IUserDialogs
    {
        void Toast(ToastConfig config);

        void Toast(string message, TimeSpan? dismissTimer = null);

        void ShowLoading(string title = null);

        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public class UserDialogsImpl : IUserDialogs
    {
        private readonly List<ToastConfig> _toasts = new List<ToastConfig>();

        public event Action<ToastConfig> Toasted;
        public event Action LoadingChanged;

        public bool IsLoading { get; private set; }
        public string LoadingTitle { get; private set; }
        public IReadOnlyList<ToastConfig> Toasts => _toasts;

        /// <summary>
        /// This stub only records the toast and raises Toasted; nothing appears on screen, unlike
        /// the library, which shows a native toast.
        /// </summary>
        public void Toast(ToastConfig config)
        {
            lock (_toasts)
                _toasts.Add(config);
            Toasted?.Invoke(config);
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            Toast(new ToastConfig(message) { Duration = dismissTimer ?? ToastConfig.DefaultDuration });
        }

        /// <summary>
        /// This stub only sets IsLoading and LoadingTitle and raises LoadingChanged; no indicator
        /// is displayed, unlike the library.
        /// </summary>
        public void ShowLoading(string title = null)
        {
            IsLoading = true;
            LoadingTitle = title;
            LoadingChanged?.Invoke();
        }

        public void HideLoading()
        {
            IsLoading = false;
            LoadingTitle = null;
            LoadingChanged?.Invoke();
        }
    }
}
