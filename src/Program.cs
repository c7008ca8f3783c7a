/*
 * Initializes the runtime modules once, calls the empty Teleport, then plots y = x squared as red
 * pixels for x from -10 to 10, and finally finalizes the graphics and system modules.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Numerics;
using PABCSystem;
namespace mivanor
{
    public class Program
    {
        
        /// <summary>
        /// Set on the first call of __InitializeModules__ so later calls skip all setup.
        /// </summary>
        public static bool __initialized = false;
        public static void Main()
        {
            __InitializeModules__();
            /* function call Teleport*/ Teleport();
            /* function call Рисование_пикселями*/ Рисование_пикселями();
            GraphWPF.GraphWPF.__FinalizeModule__();
            PABCSystem.PABCSystem.__FinalizeModule__();
        }
        
        public static void Рисование_пикселями()
        {
            // The tuple unpacks to a = -10, b = 10, h = 0.01, giving about 2000 sample points.
            var __ = System.Tuple.Create(-10.0, 10.0, 0.01);var a = __.Item1;var b = __.Item2;var h = __.Item3;System.Double x = (double)(a);
            ((GraphWPFBase.WindowType)(GraphWPF.GraphWPF.Window)).Caption = "Первая попытка";
            System.Double y;
            while (x < b) 
            {
                // Gives y between 0 (at x = 0) and 100 (at x = -10).
                y = ((System.Double)x) * ((System.Double)x);
                GraphWPF.GraphWPF.SetPixel((System.Double)x , (System.Double)y , System.Windows.Media.Colors.Red);
                x = ((System.Double)x) + ((System.Double)h);
            }
            ;
        }
        
        public static void Teleport()
        {
            // Empty body, so the call in Main has no effect.
            ;
        }
        public Program()
        {
        }
        
        
        /// <summary>
        /// Выполняет инициализацию всех модулей программы.
        /// </summary>
        public static void __InitializeModules__()
        {
            if (!Program.__initialized)
            {
                Program.__initialized = true;
                // Locale keys are added before any module's __InitModule__ runs.
                PABCSystem.PABCSystem.__CONFIG__.Add("locale", "ru");
                PABCSystem.PABCSystem.__CONFIG__.Add("full_locale", "ru-RU");
                __RedirectIOMode.__RedirectIOMode.__InitModule__();
                GraphWPF.GraphWPF.__InitModule__();
                PABCSystem.PABCSystem.__InitModule__();
                PABCExtensions.PABCExtensions.__InitModule__();
            }
        }
    }
}
