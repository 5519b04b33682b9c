/*
 * Records that a user pinned a workgroup and when, as a user-scoped view keyed by the workgroup
 * id; of the related ids only the workgroup id is set, and the rest are always null.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.WorkgroupsOrders.Views
{
   public class WorkgroupPinView: IUserScopedView
   {
      public WorkgroupPinView()
      {}

      public string   OwnerUserId { get; set; }
      public string   WorkgroupId { get; set; }
      public DateTime PinnedAt { get; set; }
      public long     Version { get; set; }

      public string ViewId => WorkgroupId;

      public string RelatedIssueId => null;

      public string RelatedUserId => null;

      public string RelatedProjectId => null;

      public string RelatedWorkgroupId => WorkgroupId;

      public string RelatedListName => null;

      public string RelatedInboxItemId => null;
   }
}
