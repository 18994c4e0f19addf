/*
 * Exposes a queue collection that is created on the first read of Queues and then reused for the
 * life of the object.
 */
using System.Runtime.InteropServices;
using DG.Exceptions;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoWF_NET.CoWF")]
    public class CoWF
    {
        private CoQueues _objQueues;

        ~CoWF()
        {
        }

        public CoQueues Queues
        {
            get
            {
                if (_objQueues == null)
                {
                    _objQueues = new CoQueues();
                }

                return _objQueues;
            }
        }
    }
}
