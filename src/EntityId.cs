/*
 * Wraps a uuid string as an entity identifier, settable after construction.
 */
using System;
namespace DorneNor.Shared
{
    public class EntityId
    {
        public String uuid { get; set; }

        public EntityId(String uuid)
        {
            this.uuid = uuid;
        }
    }
}
