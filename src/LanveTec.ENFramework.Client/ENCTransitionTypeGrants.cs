/*
 * Keeps the transition-type grants of one container and creates new ones on the server. Add first
 * checks that a transition type was given and that the container's privilege level reaches
 * CHANGE_PRIVILEGES. It then sends a create command over the container's connection, wraps the
 * returned element through CreatePrivilegeInstance and stores it with the base Add overload.
 * AddMissingPrivilege copies a grant from another collection, skipping it when an item with the
 * same target key and transition type already exists.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace LanveTec.ENFramework.Client
{
  class ENCTransitionTypeGrants : ENCPrivilegeInstances
  {
    internal ENCTransitionTypeGrants(IConnection connection, ENCCollection container, string nodeName)
    : base(connection, container, nodeName)
    {
    }

    internal override ENCPrivilegeInstance CreatePrivilegeInstance(XmlElement contents)
    {
      return new ENCTransitionTypeGrant(Container, "transitionTypeGrant", contents);
    }


    /// <summary>
    /// Builds one create command for a transitionTypeGrant at position "end" in Container; its data
    /// element carries the grantee and privilege keys, followed by the transition type's path.
    /// </summary>
    XmlDocument GetAddPrivilegeCommand(ITransitionType transitionType, Key privilegeKey, ICollection grantee)
    {
      System.Xml.XmlDocument commands = new System.Xml.XmlDocument();
      XmlElement command = XmlCommand.CreateCreateCommand(commands, "transitionTypeGrant",
        "end", Container);
      XmlElement node = (XmlElement)command.AppendChild(
        commands.CreateElement("data"));
      node.SetAttribute("targetKey", grantee.Key.ToString());
      node.SetAttribute("privilegeKey", privilegeKey.ToString());
      ((IENObject)transitionType).AppendPath(node);
      return commands;
    }

    /// <summary>
    /// Method to add new PrivilegeInstance
    /// </summary>
    public override IPrivilegeInstance Add(ITransitionType transitionType, Key privilegeKey, ICollection grantee)
    {
      if (transitionType == null)
        throw new ArgumentNullException("transitionType");

      if (Container.PrivilegeLevel < LanveTec.ENFramework.PrivilegeLevel.CHANGE_PRIVILEGES)
        throw new System.Security.SecurityException(string.Format("the currently " +
          "logged in user does not have permission to change " +
          "the privileges of {0}", Container.Description()));
      XmlElement response = Container.Connection.DoCommands(GetAddPrivilegeCommand(transitionType, privilegeKey, grantee));
      // The new grant is read from the create/transitionTypeGrant element of the server response,
      // so the stored instance reflects what the server created.
      IPrivilegeInstance pi = (IPrivilegeInstance)CreatePrivilegeInstance(
        (XmlElement)response.SelectSingleNode("create/" +
        "transitionTypeGrant"));
      return (Add(pi));
    }

    internal override void AddMissingPrivilege(IPrivilegeInstance srcPI)
    {
      ENCTransitionTypeGrant pi = (ENCTransitionTypeGrant)srcPI;
      foreach (ENCTransitionTypeGrant item in Items)
      {
        // A grant counts as already present only when both the target key and the transition type
        // match; a match on just one of them still adds a grant.
        if (srcPI.Target.Key == item.Target.Key &&
          pi.TransitionType == item.TransitionType)
        {
          return;
        }
      }
      Add(pi.TransitionType, srcPI.Privilege.Key, srcPI.Target);
    }

  }
}
