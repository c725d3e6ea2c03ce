/*
 * Holds a collection's access-state grants. Add checks the container's privilege level, sends a
 * create command to the server, wraps the returned element through CreatePrivilegeInstance and
 * registers it in the base list. AddMissingPrivilege copies a grant from another list and skips it
 * when an equal grant is already present.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	internal class ENCAccessStateGrants : ENCPrivilegeInstances
	{
		internal ENCAccessStateGrants(IConnection connection, ENCCollection container, string nodeName)
			: base(connection, container, nodeName)
        {
        }

		internal override ENCPrivilegeInstance CreatePrivilegeInstance(XmlElement contents)
		{
			return new ENCAccessStateGrant(this.Container, "accessStateGrant", contents);
		}

		/// <summary>
		/// The command creates an "accessStateGrant" at the end of the container. Its data element
		/// carries the grantee and privilege keys, followed by the state's path.
		/// </summary>
		private XmlDocument GetAddPrivilegeCommand(IState state, Key privilegeKey, ICollection grantee)
        {
            XmlDocument result = new XmlDocument();
    		XmlElement create = XmlCommand.CreateCreateCommand(result, "accessStateGrant", "end", this.Container);
		    XmlElement data = (XmlElement) create.AppendChild( result.CreateElement( "data" ) );
		    data.SetAttribute("targetKey", Convert.ToString(grantee.Key));
		    data.SetAttribute("privilegeKey", Convert.ToString(privilegeKey));
    	    ((IENObject) state).AppendPath(data);
            return result;
        }

		public IPrivilegeInstance Add(IState state, Key privilegeKey, ICollection grantee)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
			// At Initial level any grant is allowed. Otherwise the container must be at Granting
			// level and have a state that lets writers grant read, and the privilege must be Read.
			// Any other case throws SecurityException before anything is sent.
			if ( this.Container.PrivilegeLevel != PrivilegeLevel.Initial ) 
			{
				if ( this.Container.PrivilegeLevel != PrivilegeLevel.Granting || this.Container.State == null || !((ENCState) this.Container.State).CanWriterGrantRead || privilegeKey.Value != (int)CoreObjectsPrivilege.Read ) 
				{
					throw new System.Security.SecurityException(string.Format("the currently logged in user does not have permission to change the privileges of {0}", this.Container.Description()));
				}
			}
			XmlElement c = this.Container.Connection.DoCommands(this.GetAddPrivilegeCommand(state, privilegeKey, grantee));
			// The new grant is read from the server's reply, not built from the arguments.
			IPrivilegeInstance newPI = this.CreatePrivilegeInstance((XmlElement) c.SelectSingleNode("create/accessStateGrant"));
			return base.Add(newPI);
		}

		internal override void AddMissingPrivilege(IPrivilegeInstance srcPI)
		{
		    ENCAccessStateGrant srcASG = (ENCAccessStateGrant) srcPI;
		    foreach ( ENCAccessStateGrant trgASG in this.Items ) 
		    {
		        // A grant counts as present when target key, privilege key and state (compared
		        // with ==) all match.
		        if (srcPI.Target.Key == trgASG.Target.Key && srcPI.Privilege.Key == trgASG.Privilege.Key && srcASG.State == trgASG.State) 
		        {
		            return;
		        }
		    }
		    // This goes through Add, so the same privilege check applies and can throw.
		    this.Add(srcASG.State, srcPI.Privilege.Key, srcPI.Target);
		}
	}
}
