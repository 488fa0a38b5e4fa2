using System;
using MillenniumToolkit;

namespace empower2mcds
{
    /// <summary>
    /// Logon to an Empower database service, to list its projects or to work in one project; Dispose logs off.
    /// The password arrives encrypted with Utils_Crypt.
    /// </summary>
    internal class TEmpowerSession : IDisposable
    {
        internal bool IsLogged { get; private set; }
        internal string ErrorMessage { get; private set; }
        internal Project EmpowerProject { get; private set; }

        internal TEmpowerSession(string aService, string aUserName, string aPassword)
        {
            Logon(aService, "", aUserName, aPassword);
        }

        /// <summary>
        /// aProjectPath uses '\' between levels, as "Root\Sub".
        /// </summary>
        internal TEmpowerSession(string aProjectPath, TOptions aOptions)
        {
            Logon(aOptions.Service, aProjectPath, aOptions.UserName, aOptions.Password);
        }

        private void Logon(string aService, string aProjectPath, string aUserName, string aPassword)
        {
            EmpowerProject = new Project();
            ErrorMessage = "";
            try
            {
                EmpowerProject.Logon(aService, aProjectPath, aUserName, Utils_Crypt.DecryptString(aPassword));
                IsLogged = true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }
        }

        public void Dispose()
        {
            if (IsLogged)
            {
                EmpowerProject.Logoff();
                IsLogged = false;
            }
        }
    }
}
