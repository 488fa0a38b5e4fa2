// Stand-in for the Agilent OpenLab SDK (not the vendor's code): the shared services connection, written from openlab2mcds' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.OpenLab.SharedServices
{
    /// <summary>
    /// A logged-on session with the shared services: by ticket, or by user name and password
    /// checked against users.json of the data folder.
    /// </summary>
    public class Connection : IDisposable
    {
        private readonly TicketContainer Ticket;

        public ProjectCollection Projects { get; }

        public Connection(string aUrl, string aTicket)
        {
            DataFolder.CheckTicket(aTicket);
            Ticket = new TicketContainer(aTicket);
            Projects = new ProjectCollection();
        }

        public Connection(string aUrl, string aUser, string aPassword)
        {
            if (!DataFolder.IsUser(aUser, aPassword))
                throw new Security.UserAuthenticationException($"User '{aUser}' or password is not valid");
            Ticket = new TicketContainer(Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
            Projects = new ProjectCollection();
        }

        public TicketContainer GetTicketContainer()
        {
            return Ticket;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The projects of projects.json.
    /// </summary>
    public class ProjectCollection
    {
        public IEnumerable<ProjectInfo> GetAllProjectsInfo()
        {
            return DataFolder.Projects.Select(p => new ProjectInfo((int)p["Id"], (string)p["Name"])).ToList();
        }

        public ProjectInfo GetProject(int aId)
        {
            var project = DataFolder.Project(aId);
            return new ProjectInfo((int)project["Id"], (string)project["Name"]);
        }
    }

    /// <summary>
    /// Id and name of a project.
    /// </summary>
    public class ProjectInfo
    {
        public int Id { get; }
        public string Name { get; }

        internal ProjectInfo(int aId, string aName)
        {
            Id = aId;
            Name = aName;
        }
    }

    /// <summary>
    /// Holds a logon ticket; its text is the ticket.
    /// </summary>
    public class TicketContainer
    {
        private readonly string Ticket;

        internal TicketContainer(string aTicket)
        {
            Ticket = aTicket;
        }

        public override string ToString()
        {
            return Ticket;
        }
    }
}

namespace Agilent.OpenLab.SharedServices.Security
{
    /// <summary>
    /// A user name or password that the shared services refuse.
    /// </summary>
    public class UserAuthenticationException : Exception
    {
        public UserAuthenticationException(string aMessage) : base(aMessage)
        {
        }
    }
}
