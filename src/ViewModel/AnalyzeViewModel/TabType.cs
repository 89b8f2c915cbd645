/*
 * Twelve tab kinds, from Overview at 0 to SearchFuncInTaskbar at 11. Marked Serializable, so
 * inserting or reordering members shifts the numbers any serialized value refers to.
 */
using System;
namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// enum TabType 
    /// </summary>
    [Serializable()]
    public enum TabType 
    { 
        Overview, 
        VisualEffect,
        Notification,
        WindowsUpdate,
        WindowsSearch,
        OfficeUpdate,
        BuildInApp,
        Background,
        Security,
        HardwareAcceleration,
        CortanaSearch,
        SearchFuncInTaskbar
    }
}
