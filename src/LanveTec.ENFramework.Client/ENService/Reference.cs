namespace LanveTec.ENFramework.Client.ENService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetPublicKeyCompletedEventHandler(object sender, GetPublicKeyCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void OpenCompletedEventHandler(object sender, OpenCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void DoCommandsCompletedEventHandler(object sender, DoCommandsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://LanveTec.ENFramework.ENService/")]
    [System.FlagsAttribute()]
    public enum LogMode {
        
        None = 0,
        
        LogFile = 1,
        
        DBTrace = 2,
        
        LogOnlyEvents = 4,
        
        ServerLogFile = 8,
        
        ServerDBTrace = 16,
        
        TimeRoundtrips = 32,
        
        SilenceDialogs = 64,
    }
}
