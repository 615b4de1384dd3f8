// Stand-in for Dynastream.Fit.MesgBroadcaster of the Dynastream FIT SDK (not served by any
// registry): turns decoded messages into the typed message events the callers subscribe to.
namespace Dynastream.Fit
{
    public class MesgBroadcaster
    {
        public event MesgEventHandler FileIdMesgEvent;
        public event MesgEventHandler CapabilitiesMesgEvent;
        public event MesgEventHandler HrmProfileMesgEvent;
        public event MesgEventHandler SoftwareMesgEvent;
        public event MesgEventHandler FileCapabilitiesMesgEvent;
        public event MesgEventHandler MesgCapabilitiesMesgEvent;
        public event MesgEventHandler FileCreatorMesgEvent;

        public void OnMesg(object sender, MesgEventArgs e)
        {
            switch (e.mesg.Num)
            {
                case 0:
                    Raise(FileIdMesgEvent, new FileIdMesg(e.mesg));
                    break;
                case 1:
                    Raise(CapabilitiesMesgEvent, new CapabilitiesMesg(e.mesg));
                    break;
                case 4:
                    Raise(HrmProfileMesgEvent, new HrmProfileMesg(e.mesg));
                    break;
                case 35:
                    Raise(SoftwareMesgEvent, new SoftwareMesg(e.mesg));
                    break;
                case 37:
                    Raise(FileCapabilitiesMesgEvent, new FileCapabilitiesMesg(e.mesg));
                    break;
                case 38:
                    Raise(MesgCapabilitiesMesgEvent, new MesgCapabilitiesMesg(e.mesg));
                    break;
                case 49:
                    Raise(FileCreatorMesgEvent, new FileCreatorMesg(e.mesg));
                    break;
            }
        }

        /// <summary>
        /// Messages reach OnMesg already decoded against their definition, so a definition
        /// carries nothing the message events need.
        /// </summary>
        public void OnMesgDefinition(object sender, MesgDefinitionEventArgs e)
        {
        }

        private void Raise(MesgEventHandler handler, Mesg mesg)
        {
            handler?.Invoke(this, new MesgEventArgs(mesg));
        }
    }
}
