// Stand-in for System.Windows.Forms.AxHost, the ActiveX host, compiled only where the OS is not
// Windows: there is no COM here, and Mono's own AxHost throws when its handle is created. Inside
// the SealWebHost namespace this class takes precedence, so StandardSealForm's MakeSealControl binds
// to it unchanged. GetOcx() hands out the stand-in class of the program whose [Guid] is the CLSID.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SealWebHost
{
    internal class AxHost : Control, ISupportInitialize
    {
        private readonly Guid clsid;
        private object ocx;

        protected AxHost(string clsid)
        {
            this.clsid = new Guid(clsid);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected object GetOcx()
        {
            if (ocx == null)
            {
                Type type = typeof(AxHost).Assembly.GetTypes().FirstOrDefault(t =>
                {
                    GuidAttribute guid = (GuidAttribute)Attribute.GetCustomAttribute(t, typeof(GuidAttribute));
                    return guid != null && new Guid(guid.Value) == clsid;
                });
                ocx = type == null ? null : Activator.CreateInstance(type);
            }
            return ocx;
        }
    }
}
