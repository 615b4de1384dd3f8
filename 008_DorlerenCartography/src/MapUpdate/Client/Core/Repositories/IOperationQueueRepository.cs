namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
   #region Using Directives

   using System;
   using System.Collections.Generic;
   using Operation;

   #endregion

   /// <summary>
   /// Defines the members that must be implemented by a repository class that
   /// keeps track of all the operation queues in existence.
   /// </summary>
   public interface IOperationQueueRepository
   {
      /// <summary>
      /// Gets the operation queue for a given unit ID
      /// </summary>
      /// <param name="unitId">The unit ID.</param>
      /// <returns></returns>
      IOperationQueue GetOperationQueue( long unitId );

      /// <summary>
      /// Gets a collection of all operation queues currently loaded into memory.
      /// </summary>
      /// <value>The collection of operation queues.</value>
      IEnumerable<IOperationQueue> AllOperationQueues { get; }

      /// <summary>
      /// Raised when an operation queue is added.
      /// </summary>
      event EventHandler<OperationQueueRepoChangedArgs> QueueAdded;

      /// <summary>
      /// Raised when an operation queue has been removed.
      /// </summary>
      event EventHandler<OperationQueueRepoChangedArgs> QueueRemoved;
   }
}
