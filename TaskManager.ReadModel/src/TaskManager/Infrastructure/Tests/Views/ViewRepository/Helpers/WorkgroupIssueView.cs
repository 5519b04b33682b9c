/*
 * Serves as a user-scoped view entity for view repository tests, identified by a composite key
 * built from its id and an included property id. Equality and hashing work from that key, and the
 * underscore-prefixed members are plain settable flags.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Tests.Views.ViewRepository.Helpers
{
   public class WorkgroupIssueView: IUserScopedView
   {
      public WorkgroupIssueView()
      {}

      /// <summary>
      /// SideProperty is only stored here and takes no part in the key or in equality.
      /// </summary>
      public WorkgroupIssueView (string id, string propertyIncludedInViewId, bool sideProperty)
      {
         Id = id;
         PropertyIncludedInViewId = propertyIncludedInViewId;
         SideProperty = sideProperty;
      }

      public string         Id { get; }
      /// <summary>
      /// Example: Id "w1" and PropertyIncludedInViewId "p2" give "w1:p2"; a null part joins as an
      /// empty string, so Id "w1" with a null property gives "w1:".
      /// </summary>
      public string         ViewId => Id + ":" + PropertyIncludedInViewId;
      public long          Version { get; set; }
      public string        RelatedIssueId { get; }
      public string        RelatedUserId { get; }
      public string        RelatedProjectId { get; }
      public string        RelatedWorkgroupId { get; }
      public string        RelatedListName { get; }
      public string        PropertyIncludedInViewId { get; set; }
      public bool          SideProperty { get; set; }
      public string        RelatedInboxItemId { get; }

      public bool _IsFromCache { get; set; }
      public bool _IsFromContext { get; set; }
      public bool _IsRemovedInCache { get; set; }

      public bool Equals (WorkgroupIssueView? other)
      {
         if (other is null)
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         // Two instances are equal when their composite keys match, even if their Version or
         // SideProperty values differ.
         return ViewId == other.ViewId;
      }

      public override bool Equals (object? obj)
      {
         if (obj is null)
         {
            return false;
         }
         if (ReferenceEquals(this, obj))
         {
            return true;
         }
         // An exact runtime type match is required, so through this overload an instance of a
         // derived class never equals an instance of this class.
         if (obj.GetType() != GetType())
         {
            return false;
         }
         return Equals((WorkgroupIssueView)obj);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(Id, ViewId);
      }

      public string OwnerUserId { get; set; }
   }
}
