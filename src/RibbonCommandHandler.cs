/*
 * Lets a ribbon button run a command. The clicked button is passed to Execute as the parameter,
 * and its CommandParameter string is queued on the active document to run as if typed.
 */
using System;
using System.Windows.Input;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;

namespace GalraNex
{
    /* Ribbon按钮的命令响应：点击时把按钮的命令发送到当前文档 */
    public class RibbonCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            RibbonButton btn = parameter as RibbonButton;
            // Any other parameter is ignored. CanExecute is always true and CanExecuteChanged is
            // never raised, so the button never turns disabled.
            if (btn != null)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                doc.SendStringToExecute((string)btn.CommandParameter, true, false, true);
            }
        }
    }
}
