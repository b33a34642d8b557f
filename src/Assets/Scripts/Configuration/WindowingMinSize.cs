/*
 * Sets a minimum size for user resizing of the Windows player window by replacing its window
 * procedure through user32. Awake creates one static delegate and starts a coroutine that retries
 * each frame until the process reports a main window handle. Hook then installs WindowProcedure
 * and keeps the procedure it replaced. WindowProcedure answers the size-limit query itself and
 * forwards every other message to that previous procedure. Destroy messages, OnDestroy and
 * OnApplicationQuit all lead to Unhook, which puts the previous procedure back. The handle,
 * previous procedure and hooked flag are static and shared by all instances, while the minimum
 * comes from the last instance to run Awake.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    public class WindowingMinSize : MonoBehaviour
    {
        private const int WindowLongWindowProcedure = -4;
        private const int WindowLongStyle = -16;
        private const int WindowLongExtendedStyle = -20;
        private const uint MessageGetMinMaxInfo = 0x0024;
        private const uint MessageDestroy = 0x0002;
        private const uint MessageNonClientDestroy = 0x0082;

        private delegate IntPtr WindowProcedureDelegate(
            IntPtr windowHandle,
            uint message,
            IntPtr wParam,
            IntPtr lParam);

        // GC protection
        private static WindowProcedureDelegate windowProcedureDelegateInstance;
        /// <summary>
        /// Holds the procedure that was installed before Hook; while it is zero, Unhook does
        /// nothing.
        /// </summary>
        private static IntPtr previousWindowProcedure = IntPtr.Zero;
        private static IntPtr mainWindowHandle = IntPtr.Zero;
        private static bool isHooked;

        // editable minimum client size exposed to Inspector
        public int MinimumClientWidth = 1280;
        /// <summary>
        /// Both minimums are client-area pixels, and WindowProcedure adds the window frame on top
        /// before applying them.
        /// </summary>
        public int MinimumClientHeight = 768;

        // Singleton access
        private static WindowingMinSize instance;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr(
            IntPtr windowHandle,
            int index,
            IntPtr newLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr CallWindowProc(
            IntPtr previousWindowFunction,
            IntPtr windowHandle,
            uint message,
            IntPtr wParam,
            IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AdjustWindowRectEx(
            ref RectStruct rectangle,
            uint style,
            bool hasMenu,
            uint extendedStyle);

        [DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr windowHandle, int index);

        [StructLayout(LayoutKind.Sequential)]
        private struct PointStruct
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RectStruct
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MinMaxInfo
        {
            public PointStruct Reserved;
            public PointStruct MaximumSize;
            public PointStruct MaximumPosition;
            public PointStruct MinimumTrackSize;
            public PointStruct MaximumTrackSize;
        }

        private void Awake()
        {
            // Make GameObject persistent
            DontDestroyOnLoad(gameObject);
            // The last Awake wins, and the hook reads its minimums through InstanceWidth and
            // InstanceHeight.
            instance = this;

            // Kept once: a hooked window still calls the first delegate.
            windowProcedureDelegateInstance ??= new WindowProcedureDelegate(WindowProcedure);

            // Hooking waits for a window handle, which the coroutine retries once per frame.
            StartCoroutine(EnsureHookCoroutine());
        }

        private System.Collections.IEnumerator EnsureHookCoroutine()
        {
            while (mainWindowHandle == IntPtr.Zero)
            {
                mainWindowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                if (mainWindowHandle == IntPtr.Zero)
                {
                    yield return null;
                }
            }

            Hook();
        }

        private void OnDestroy()
        {
            // The reference is cleared only if it still points here, so destroying an older
            // instance keeps a newer one's minimums.
            if (instance == this)
                instance = null;

            // Unhook checks isHooked, so reaching it from both OnDestroy and OnApplicationQuit
            // restores the procedure once.
            Unhook();
        }

        private void OnApplicationQuit()
        {
            Unhook();
        }

        private static void Hook()
        {
            if (isHooked || mainWindowHandle == IntPtr.Zero)
                return;

            // SetWindowLongPtr returns the procedure it replaced, and a zero result leaves
            // isHooked false.
            previousWindowProcedure = SetWindowLongPtr(
                mainWindowHandle,
                WindowLongWindowProcedure,
                Marshal.GetFunctionPointerForDelegate(windowProcedureDelegateInstance));

            if (previousWindowProcedure != IntPtr.Zero)
            {
                isHooked = true;
            }
        }

        private static void Unhook()
        {
            if (!isHooked || mainWindowHandle == IntPtr.Zero || previousWindowProcedure == IntPtr.Zero)
                return;

            SetWindowLongPtr(
                mainWindowHandle,
                WindowLongWindowProcedure,
                previousWindowProcedure);

            // Clearing the handle as well means a later Hook call returns early until a handle is
            // read again.
            isHooked = false;
            previousWindowProcedure = IntPtr.Zero;
            mainWindowHandle = IntPtr.Zero;
        }

        private static IntPtr WindowProcedure(
            IntPtr windowHandle,
            uint message,
            IntPtr wParam,
            IntPtr lParam)
        {
            if (message == MessageGetMinMaxInfo)
            {
                // The current style bits let AdjustWindowRectEx size the frame, and false says
                // there is no menu bar.
                uint style = GetWindowLong(windowHandle, WindowLongStyle);
                uint extendedStyle = GetWindowLong(windowHandle, WindowLongExtendedStyle);

                int minClientWidth = InstanceWidth;
                int minClientHeight = InstanceHeight;

                RectStruct minRectangle = new RectStruct
                {
                    Left = 0,
                    Top = 0,
                    Right = minClientWidth,
                    Bottom = minClientHeight
                };

                // Example: if the frame adds 16 px across and 39 px down, a 1280x768 client
                // minimum becomes a 1296x807 window minimum.
                AdjustWindowRectEx(ref minRectangle, style, false, extendedStyle);

                int minimumWindowWidth = minRectangle.Right - minRectangle.Left;
                int minimumWindowHeight = minRectangle.Bottom - minRectangle.Top;

                // The system's MINMAXINFO is copied out, its minimum track size is raised only
                // where it is smaller, and then it is written back in place.
                MinMaxInfo minMaxInfo =
                    Marshal.PtrToStructure<MinMaxInfo>(lParam);

                if (minMaxInfo.MinimumTrackSize.X < minimumWindowWidth)
                    minMaxInfo.MinimumTrackSize.X = minimumWindowWidth;

                if (minMaxInfo.MinimumTrackSize.Y < minimumWindowHeight)
                    minMaxInfo.MinimumTrackSize.Y = minimumWindowHeight;

                Marshal.StructureToPtr(
                    minMaxInfo,
                    lParam,
                    false);

                // Returning zero marks the query as handled; it is not forwarded, so the previous
                // procedure never sees it.
                return IntPtr.Zero;
            }

            // The previous procedure is copied before Unhook, which zeroes the field, so destroy
            // messages still reach the original procedure.
            IntPtr previous = previousWindowProcedure;

            if (message == MessageNonClientDestroy || message == MessageDestroy)
            {
                Unhook();
            }

            return CallWindowProc(
                previous,
                windowHandle,
                message,
                wParam,
                lParam);
        }

        // ----- Instance accessors used by the hook (fall back to defaults when no instance exists) -----
        private static int InstanceWidth => instance != null ? instance.MinimumClientWidth : 1280;
        /// <summary>
        /// These fallbacks match the Inspector defaults and are used whenever no instance is set
        /// when the query arrives.
        /// </summary>
        private static int InstanceHeight => instance != null ? instance.MinimumClientHeight : 768;
    }
}
