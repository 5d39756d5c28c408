/*
 * Starts the WinForms application as one instance per executable file. Main asks RunningInstance
 * for another process with the same name and file path. If there is none it runs MainFrm;
 * otherwise it passes that process to HandleRunningInstance, which finds its window and brings it
 * forward. The window is found through EnumWindows with EnumWindowsProc as the callback, which
 * records a matching top-level window in processWnd and stops the walk; GetCurrentWindowHandle
 * then reads the handle from that table.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Text;



namespace booklibray
{
    static class Program
    {
        /// <summary>
        /// Values for the nCmdShow argument of the Win32 ShowWindow functions.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_NORMAL = 1;
        private const int SW_MAXIMIZE = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);//显示或隐藏窗口

        /// <summary>
        /// 代理方法，获取指定句柄的窗口标题
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowText")]
        public static extern int GetWindowText(
          IntPtr hwnd,  //句柄
          string lpString,//用于获取窗体标题的文本缓冲区
          int cch       //文本缓冲区的最大长度
          );

        //WinApi函数
        [DllImport("user32.dll")]
        private static extern Int32 GetWindowTextW(
        IntPtr hWnd,   //Window handle

        [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder lpString, //Window text buffer

        Int32 nMaxCount    //Maximum number of characters to copy 
        );

        //枚举窗口回调函数：除了lParam是为EnumWindows调用应用程序而提供的以外，其他参数同EnumChildProc都一样。  
        public delegate bool WNDENUMPROC(IntPtr hwnd, uint lParam);

        //枚举所有顶层窗口  
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool EnumWindows(WNDENUMPROC lpEnumFunc, uint lParam);

        //得到父窗口  
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        //GetWindowThreadProcessId  
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(uint dwErrCode);

        /// <summary>
        /// Maps a process id, boxed as uint, to a window handle boxed as IntPtr; written by
        /// EnumWindowsProc and read by GetCurrentWindowHandle.
        /// </summary>
        static Hashtable processWnd = null;//注意这里，查询进程窗口句柄的索引集合  

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both visual settings must be applied before any form is created.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);


            Process instance = RunningInstance();
            if (instance == null)
            {
                System.Windows.Forms.Application.Run(new MainFrm());
            }
            else
            {
                HandleRunningInstance(instance);
            }
        }

        //软件只运行一次
        private static void RunOnlyOneInstance1()
        {
            bool result;
            // A named mutex with initiallyOwned set to true: result is true only when this call
            // created it, and disposing it at the end of the using block releases it after
            // Application.Run returns.
            using (Mutex m = new Mutex(true, Application.ProductName, out result))
            {
                if (result)
                {
                    Application.Run(new MainFrm());
                }
                else
                {
                    MessageBox.Show("程序已经运行！");
                    Thread.Sleep(1000);
                    Environment.Exit(1);
                }
            }
        }

        private static void RunOnlyOneInstance2()
        {
            // Counts processes whose name equals Application.CompanyName. More than one leads to a
            // message, a one-second pause and exit code 1.
            Process[] pro = Process.GetProcessesByName(Application.CompanyName);
            if (pro.Length > 1)
            {
                MessageBox.Show("应用程序已经在运行中。。");
                Thread.Sleep(1000);
                Environment.Exit(1);
            }
            else
            {
                Application.Run(new MainFrm());
            }
        }

        /// <summary>
        /// Skips the current process by Id and compares the executing assembly's path, after
        /// Replace, with the other process's main module path; the two must be exactly equal.
        /// </summary>
        public static Process RunningInstance()
        {
            //获取当前运行的进程
            Process current = Process.GetCurrentProcess();

            //遍历与当前进程名称相同的进程列表

            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                //如果实例已经存在则忽略当前进程
                if (process.Id != current.Id)
                {
                    //保证要打开的进程同已经存在的进程来自同一文件路径
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "//") == process.MainModule.FileName)
                    {
                        // The first other process with the same name and the same executable file
                        // is returned, so a copy started from another folder is ignored.
                        return process;
                    }
                }
            }
            // No other copy exists, so Main starts the form.
            return null;
        }

        //获取指定进程的窗口句柄
        public static IntPtr GetCurrentWindowHandle(Process instance)
        {
            IntPtr hwnd = IntPtr.Zero;
            processWnd = new Hashtable();  //实例化进程窗口句柄的索引集合；

            uint lpdwProcId = (uint)instance.Id;

            //从集合中尝试根据进程ID获得窗口句柄；  
            object objwnd = processWnd[lpdwProcId];
            if (objwnd != null)
            {
                hwnd = (IntPtr)objwnd;
                if (hwnd != IntPtr.Zero && IsWindow(hwnd))//检查窗口句柄是不是有效  
                {
                    return hwnd;
                }
                else
                {
                    hwnd = IntPtr.Zero;
                }
            }

            // EnumWindowsProc stops the walk by returning false after SetLastError(0). EnumWindows
            // then returns false with a last error of 0, which this check tells apart from a real
            // failure. When no window matches, EnumWindows returns true and hwnd stays
            // IntPtr.Zero.
            bool bResult = EnumWindows(new WNDENUMPROC(EnumWindowsProc), lpdwProcId);
            if (!bResult && Marshal.GetLastWin32Error() == 0)
            {
                objwnd = processWnd[lpdwProcId];
                if (objwnd != null)
                {
                    hwnd = (IntPtr)objwnd;
                }
            }
            return hwnd;
        }


        /// <summary>
        /// Called by EnumWindows once for each top-level window, with lParam carrying the process
        /// id; returning true moves on to the next window.
        /// </summary>
        private static bool EnumWindowsProc(IntPtr hwnd, uint lParam)
        {
            uint lpdwProcessId = 0;

            // GetWindowTextW copies at most Capacity characters including the terminator, so
            // titles longer than 255 characters are cut.
            StringBuilder ss = new StringBuilder(256);
            //检查调用GetParent是否获得句柄  
            if (GetParent(hwnd) == IntPtr.Zero)
            {
                GetWindowThreadProcessId(hwnd, ref lpdwProcessId);
                GetWindowTextW(hwnd, ss, ss.Capacity);
                // A window matches only when it has no parent, belongs to the target process and
                // has a title containing this literal text; that process's other windows are
                // skipped.
                if (lpdwProcessId == lParam && ss.ToString().Contains("文档"))
                {
                    processWnd[lpdwProcessId] = hwnd;
                    SetLastError(0);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 再次实例化一个应用程序后,如果第二进程启动成功，那么，第二个启动的进程句柄需要肯定是存在的
        /// 否则，则是这个进程已经在启动时被自动关闭了。
        /// </summary>
        public static void HandleRunningInstance(Process instance)
        {
            // hWnd is IntPtr.Zero when no window was found and is still passed to both calls.
            // SW_NORMAL restores a minimized window without waiting for its thread, then
            // SetForegroundWindow brings it to the front.
            IntPtr hWnd = GetCurrentWindowHandle(instance);

            //窗口已经最小化
            ShowWindowAsync(hWnd, SW_NORMAL);

            //将当前窗体显示置前
            SetForegroundWindow(hWnd);
        }

       

    }
}
