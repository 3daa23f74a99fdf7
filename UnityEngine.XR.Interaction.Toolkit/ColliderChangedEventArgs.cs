using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace UnityEngine.XR.Interaction.Toolkit
{
    /// <summary>
    /// Event args for informing about changes to interactable colliders.
    /// </summary>
    public sealed class CollidersChangedEventArgs
    {
        /// <summary>
        /// The interactable to which the associated collider has been / will be / or was registered to.
        /// </summary>
        public IXRInteractable interactable { get; set; }
        /// <summary>
        /// The type of update for the collider / interactable relationship.
        /// </summary>
        public ColliderUpdateType updateType { get; set; }
        /// <summary>
        /// The collider that is associated with the change.
        /// </summary>
        public Collider collider { get; set; }
    }
    
    /// <summary>
    /// Kind of change reported in CollidersChangedEventArgs.updateType. Added has the value 0, so
    /// args created without setting updateType read as Added, and reordering these members changes
    /// their integer values.
    /// </summary>
    public enum ColliderUpdateType
    {
        /// <summary>
        /// Collider has been added 
        /// </summary>
        Added,
        /// <summary>
        /// Collider has been removed
        /// </summary>
        Removed,
        /// <summary>
        /// Collider in the scene have been modified.
        /// </summary>
        Refreshed,
    }
}
