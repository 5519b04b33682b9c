/*
 * Turns a workgroup view row into a contact by copying its id, name and avatar fields into a
 * workgroup data object and wrapping that object, returning null when the view is null.
 */
namespace TaskManager.ReadModel.Workgroups
{
   public static class WorkgroupDataMapper
   {
      static Common.WorkgroupData Map (Views.WorkgroupView? workgroup)
      {
         if (workgroup is null)
         {
            return null;
         }

         var result = new Common.WorkgroupData()
            {
               WorkgroupId = workgroup.WorkgroupId,
               Name        = workgroup.Name,
               AvatarColor = workgroup.AvatarColor,
               AvatarPath  = workgroup.AvatarPath,
            };

         return result;
      }

      public static Contacts.WorkgroupContact MapToContact (Views.WorkgroupView? workgroup)
      {
         if (workgroup is null)
         {
            return null;
         }

         // Map cannot return null here because the null check above has already returned.
         var result = new Contacts.WorkgroupContact()
            {
               Contact = Map(workgroup),
            };

         return result;
      }
   }
}
