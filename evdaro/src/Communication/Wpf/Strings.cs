namespace evdaro.Communication.Wpf {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    public class Strings {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        
        [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
        internal Strings() {
        }
        
        [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager { get {
            if ((resourceMan == null)) {
                ResourceManager temp = new ResourceManager("evdaro.Communication.Wpf.Strings", typeof(Strings).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
        }
        
        /// <summary>Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.</summary>
        [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static CultureInfo Culture { get {
            return resourceCulture;
        } set {
            resourceCulture = value;
        } }
        
        public static string AppendLineEnds => ResourceManager.GetString("AppendLineEnds", resourceCulture);

        public static string Baudrate => ResourceManager.GetString("Baudrate", resourceCulture);
        
        public static string BroadcastAllNicsSeperately => ResourceManager.GetString("BroadcastAllNicsSeperately", resourceCulture);

        public static string BroadcastClient => ResourceManager.GetString("BroadcastClient", resourceCulture);

        public static string BroadcastClientSettings => ResourceManager.GetString("BroadcastClientSettings", resourceCulture);

        public static string BroadcastServer => ResourceManager.GetString("BroadcastServer", resourceCulture);

        public static string BroadcastServerSettings => ResourceManager.GetString("BroadcastServerSettings", resourceCulture);
        
        public static string Connect => ResourceManager.GetString("Connect", resourceCulture);
        
        public static string Databits => ResourceManager.GetString("Databits", resourceCulture);
        
        public static string Description => ResourceManager.GetString("Description", resourceCulture);

        public static string Disconnect => ResourceManager.GetString("Disconnect", resourceCulture);
        
        public static string Enabled => ResourceManager.GetString("Enabled", resourceCulture);
        
        public static string Encoding => ResourceManager.GetString("Encoding", resourceCulture);

        public static string Even => ResourceManager.GetString("Even", resourceCulture);
        
        public static string KeepAliveFailureInterval => ResourceManager.GetString("KeepAliveFailureInterval", resourceCulture);

        public static string KeepAliveInterval => ResourceManager.GetString("KeepAliveInterval", resourceCulture);
        
        public static string Layer => ResourceManager.GetString("Layer", resourceCulture);
        
        public static string LineBeginDelimiter => ResourceManager.GetString("LineBeginDelimiter", resourceCulture);

        public static string LineEndDelimiter => ResourceManager.GetString("LineEndDelimiter", resourceCulture);
        
        public static string LocalPort => ResourceManager.GetString("LocalPort", resourceCulture);
        
        public static string Mark => ResourceManager.GetString("Mark", resourceCulture);
        
        public static string None => ResourceManager.GetString("None", resourceCulture);

        public static string Odd => ResourceManager.GetString("Odd", resourceCulture);
        
        public static string One => ResourceManager.GetString("One", resourceCulture);
        
        public static string OnePointFive => ResourceManager.GetString("OnePointFive", resourceCulture);
        
        public static string Parity => ResourceManager.GetString("Parity", resourceCulture);

        public static string Port => ResourceManager.GetString("Port", resourceCulture);
        
        public static string RemoteHost => ResourceManager.GetString("RemoteHost", resourceCulture);

        public static string RemoteHostOnly => ResourceManager.GetString("RemoteHostOnly", resourceCulture);
        
        public static string RemotePort => ResourceManager.GetString("RemotePort", resourceCulture);

        public static string RequestToSend => ResourceManager.GetString("RequestToSend", resourceCulture);

        public static string RequestToSendXOnXOff => ResourceManager.GetString("RequestToSendXOnXOff", resourceCulture);
        
        public static string Serial => ResourceManager.GetString("Serial", resourceCulture);
        
        public static string SerialSettings => ResourceManager.GetString("SerialSettings", resourceCulture);
        
        public static string Settings => ResourceManager.GetString("Settings", resourceCulture);
        
        public static string Space => ResourceManager.GetString("Space", resourceCulture);

        public static string Startbits => ResourceManager.GetString("Startbits", resourceCulture);

        public static string Stopbits => ResourceManager.GetString("Stopbits", resourceCulture);
        
        public static string TcpClient => ResourceManager.GetString("TcpClient", resourceCulture);
        
        public static string TcpClientSettings => ResourceManager.GetString("TcpClientSettings", resourceCulture);

        public static string TcpServer => ResourceManager.GetString("TcpServer", resourceCulture);

        public static string TcpServerSettings => ResourceManager.GetString("TcpServerSettings", resourceCulture);

        public static string Two => ResourceManager.GetString("Two", resourceCulture);
        
        public static string Type => ResourceManager.GetString("Type", resourceCulture);
        
        public static string UdpReceiver => ResourceManager.GetString("UdpReceiver", resourceCulture);
        
        public static string UdpReceiveSettings => ResourceManager.GetString("UdpReceiveSettings", resourceCulture);
        
        public static string UdpSender => ResourceManager.GetString("UdpSender", resourceCulture);

        public static string UdpSendSettings => ResourceManager.GetString("UdpSendSettings", resourceCulture);
        
        public static string UseHardwareHandshakeWhenNone => ResourceManager.GetString("UseHardwareHandshakeWhenNone", resourceCulture);
        
        public static string UseHardwareHandshakeWhenNoneDescription => ResourceManager.GetString("UseHardwareHandshakeWhenNoneDescription", resourceCulture);
        
        public static string UseStreamSerialization => ResourceManager.GetString("UseStreamSerialization", resourceCulture);
        
        public static string XOnXOff => ResourceManager.GetString("XOnXOff", resourceCulture);
    }
}
