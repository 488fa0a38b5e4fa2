// Stand-in for the Chromeleon SDK (Thermo.Chromeleon.Sdk.Common): the SDK entry points. Logon checks user,
// password and role against the users of the data vaults (vault.json); items come from VaultStore.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.UserInterface;
using Thermo.Chromeleon.Sdk.Interfaces.UserManagement;

namespace Thermo.Chromeleon.Sdk.Common
{
    /// <summary>Entry point of the SDK: logon, item factory and dialogs.</summary>
    public static class CmSdk
    {
        public static ILogon Logon { get; } = new VaultLogon();

        public static IItemFactory GetItemFactory() => new VaultItemFactory();

        public static IUserInterfaceFactory GetUserInterfaceFactory() => new DialogFactory();
    }

    /// <summary>The span in which the SDK is used; the user is logged off at its end.</summary>
    public sealed class CmSdkScope : IDisposable
    {
        public void Dispose()
        {
            CmSdk.Logon.DoLogoff();
        }
    }

    internal class Role : IRole
    {
        public Role(string aName) { Name = aName; }
        public string Name { get; }
    }

    internal class VaultLogon : ILogon
    {
        public IEnumerable<IRole> AvailableRoles =>
            Users.SelectMany(u => u["roles"] ?? Enumerable.Empty<Newtonsoft.Json.Linq.JToken>()).Select(r => (string) r)
                .Distinct().Select(r => (IRole) new Role(r)).ToList();

        public bool IsLoggedOn => LoggedOnUserName != null;

        public string LoggedOnUserName { get; private set; }

        /// <summary>A null role takes the user's first role.</summary>
        public void DoSilentLogon(string aUserName, string aPassword, IRole aRole)
        {
            var wUser = Users.FirstOrDefault(u => (string) u["name"] == aUserName && (string) u["password"] == aPassword
                && (aRole == null || (u["roles"]?.Any(r => (string) r == aRole.Name) ?? false)));
            if (wUser == null)
            {
                throw new UserManagementException("Logon failed: wrong user name, password or role for '" + aUserName + "'");
            }
            LoggedOnUserName = aUserName;
        }

        public void DoLogon()
        {
            using (var wDialog = new LogonDialog(this))
            {
                wDialog.ShowDialog();
            }
        }

        public void DoLogoff()
        {
            LoggedOnUserName = null;
        }

        private static IEnumerable<Newtonsoft.Json.Linq.JToken> Users => VaultStore.Vaults.SelectMany(v => v.Users).ToList();
    }

    internal class VaultItemFactory : IItemFactory
    {
        public bool TryGetItem<T>(Uri aUrl, out T aItem) where T : class, IDataItem
        {
            aItem = VaultStore.Find(aUrl) as T;
            return aItem != null;
        }
    }

    internal class DialogFactory : IUserInterfaceFactory
    {
        public IObjectPickerDialog CreateObjectPickerDialog() => new ObjectPickerDialog();
    }
}
