/*
 * Carries a profile index, DLL path and profile list box together.
 */
using System;

namespace EvreLin
{
    public struct ProfileThreadStruct
    {
        public int Index;
        public string DllPath;
        public ProfileListBox MainWindowProfileList;
    }
}
