/*
 * Base class for request builders. Subclasses fill xmlRequest and fileName as parallel lists, and
 * the getters hand out those same list objects.
 */
using System.Collections.Generic;

namespace SquidShared
{
    public abstract class Requests
    {
        protected List<string> xmlRequest;
        protected List<string> fileName;

        public List<string> getAllXmlRequest()
        {
            return xmlRequest;
        }

        public List<string> getAllRequestedFileName()
        {
            return fileName;
        }

        public void Track()
        {
        }
    }
}
