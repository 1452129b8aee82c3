using System;

namespace Agent.Core.Data
{
    /// <summary>
    /// The agent's record of a configuration object.
    /// </summary>
    public class Entity
    {
        public Entity()
        {
            With = new EntityLinks(this);
        }

        public Guid Id { get; set; }

        public int Number { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int Category { get; set; }

        public int SubType { get; set; }

        /// <summary>
        /// The object this one physically sits under (Guid.Empty for a root).
        /// </summary>
        public Guid PhysicalParentId { get; private set; }

        /// <summary>
        /// Records the entity's links and returns the entity.
        /// </summary>
        public EntityLinks With { get; }

        public class EntityLinks
        {
            private readonly Entity entity;

            internal EntityLinks(Entity entity)
            {
                this.entity = entity;
            }

            public Entity PhysicalParent(Guid parentId)
            {
                entity.PhysicalParentId = parentId;
                return entity;
            }
        }
    }
}
