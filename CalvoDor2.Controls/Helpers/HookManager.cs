/*
 * Hooks the native messages of the web view windows shown during a slide show. A window placed
 * over the slide keeps that place: the system move command is swallowed, so dragging its title
 * bar does not take it off the slide. A centred window can be moved. Each window is hooked once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace CalvoDor2.Controls.Helpers
{
    public class HookManager
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;

        private static readonly Lazy<HookManager> _instance = new Lazy<HookManager>(() => new HookManager());

        private readonly Dictionary<IntPtr, bool> _canMove = new Dictionary<IntPtr, bool>();

        public static HookManager Instance => _instance.Value;

        public void AddHook(Window window, bool isCenterScreen)
        {
            var hWnd = new WindowInteropHelper(window).Handle;
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            lock (_canMove)
            {
                if (!_canMove.ContainsKey(hWnd))
                {
                    HwndSource.FromHwnd(hWnd)?.AddHook(WndProc);
                    window.Closed += (s, e) => { lock (_canMove) { _canMove.Remove(hWnd); } };
                }
                _canMove[hWnd] = isCenterScreen;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_MOVE)
            {
                lock (_canMove)
                {
                    handled = _canMove.TryGetValue(hwnd, out bool canMove) && !canMove;
                }
            }
            return IntPtr.Zero;
        }
    }
}
