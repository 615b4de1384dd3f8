using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Known garage content types
    /// </summary>
    [Flags]
    public enum CoreGarageContentType : int
    {
        None = 0,
        Vehicle = 1,
        Voices  = 2,
        Collection = 4,
        /// <summary>
        /// All is the sum of every flag, 1 + 2 + 4 = 7; a new flag must be added to it by hand, or
        /// All will not include it.
        /// </summary>
        All = 7 // Currently Vehicle + Voices + Collection  
                // (we do not yet have a content type that is a composite of all content types known at any given time, so we must carefully update values below in case more content types are added in the future)
    }
}
