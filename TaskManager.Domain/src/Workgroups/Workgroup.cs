/*
 * Event-sourced aggregate for a workgroup: its name, deletion flag, members (real and virtual) and
 * sections, including the predefined active and completed ones and the issues list tied to each
 * section. Every public command checks its rules with Assert, which throws the named exception,
 * and then passes an event to Apply. Fields are written only in the private When overloads, one
 * per event type. A new group comes from the first constructor, built from a creator and
 * predefined sections; an existing one comes from the second constructor, built from its events
 * and stream version. Section bookkeeping is spread over several id sets that the handlers keep in
 * step.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups.Events;
using TaskManager.Domain.Workgroups.Events.VirtualWorkgroupMemberReplaced;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;
using TaskManager.Domain.Workgroups.Events.WorkgroupIssueAssigneeInvitationCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberAdded;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberJoined;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberRemoved;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberRoleChanged;
using TaskManager.Domain.Workgroups.Events.WorkgroupNameChanged;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Workgroups;

public class Workgroup : EventSourcedEntity<Workgroup>, IAggregateRoot, IProvidePredefinedWorkgroupSections
                        ,IWorkgroup
{
    public override Id<Workgroup> Id { get; protected set; }
    public string Name { get; private set; }
    public bool IsDeleted { get; private set; }
    public IReadOnlyList<Id<User>> Members => _members;
    /// <summary>
    /// Set only by the selection events, which only the creating constructor applies, so the active
    /// and completed sections never change afterwards.
    /// </summary>
    public Id<WorkgroupSection> ActiveSectionId { get; private set; }
    public Id<WorkgroupSection> CompletedSectionId { get; private set; }
    /// <summary>
    /// Member user ids in insertion order, real and virtual alike; Members returns this list
    /// itself, not a copy.
    /// </summary>
    private readonly List<Id<User>> _members = [];
    /// <summary>
    /// Subset of _members flagged virtual when added; HasOnlyOneRealMember subtracts it to count
    /// real members.
    /// </summary>
    private readonly HashSet<Id<User>> _virtualMembersIds = [];
    /// <summary>
    /// Maps a section id to its attached issues list id; sections missing here get a derived id
    /// from GetSectionOrderListId.
    /// </summary>
    private Dictionary<Id<WorkgroupSection>, Id<IssuesList>> _sectionsListsIds = [];
    /// <summary>
    /// Every section id ever created, and it never shrinks on deletion, so AddCustomSection cannot
    /// reuse a deleted section's id.
    /// </summary>
    private readonly HashSet<Id<WorkgroupSection>> _usedSectionsIds = [];
    /// <summary>
    /// Section ids that were created and not yet deleted; DeleteCustomSection ignores ids outside
    /// this set.
    /// </summary>
    private readonly HashSet<Id<WorkgroupSection>> _existingSectionsIds = [];
    /// <summary>
    /// Holds custom sections only, because predefined ones are created non-editable; it gates
    /// SetCustomSectionName.
    /// </summary>
    private readonly HashSet<Id<WorkgroupSection>> _editableSectionsIds = [];
    /// <summary>
    /// Holds custom sections only; SetSectionsOrder keeps just these ids.
    /// </summary>
    private readonly HashSet<Id<WorkgroupSection>> _sortableSections = [];

    /// <summary>
    /// All asserts run before the first Apply, so a rejected argument throws before anything is
    /// applied. The order of the Apply calls matters: WorkgroupCreatedV3 sets Id first, each
    /// section is created before it is selected, and AddMember comes last, so _members is still
    /// empty and the creator enters through the first-member branch with no membership check.
    /// </summary>
    public Workgroup(ICollaborator creator, Id<Workgroup> id, string name, string avatarColor, PredefinedSections predefinedSections)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(creator, nameof (creator));
        Assert.ArgumentNotNull<ArgumentRequired>(predefinedSections, nameof (predefinedSections));
        Assert.ArgumentNotNull<ArgumentRequired>(predefinedSections.Active, nameof (PredefinedSections.Active));
        Assert.True<UniqueSectionIdRequired>(predefinedSections.Completed.Id != predefinedSections.Active.Id);
        Assert.True<InvalidWorkgroupName>(IsValidGroupName(name), name);
        
        Assert.False<VirtualCollaboratorCannotBeMemberOfWorkgroup>(creator.IsVirtualUser,
            $"Collaborator with user id {creator.UserId} is virtual and cannot be creator of workgroup {id}");

        Apply(new WorkgroupCreatedV3(creator.UserId, id, name, avatarColor));
        // Predefined sections are created with both flags false, so they never enter the editable
        // or sortable sets.
        Apply(new SectionCreatedV1(creator.UserId, id, predefinedSections.Active.Id, predefinedSections.Active.Name, false, false));
        Apply(new ActiveSectionSelectedV1(id, predefinedSections.Active.Id));
        Apply(new SectionCreatedV1(creator.UserId, id, predefinedSections.Completed.Id, predefinedSections.Completed.Name, false, false));
        Apply(new CompletedSectionSelectedV1(id, predefinedSections.Completed.Id));
        AddMember(creator.UserId, creator);
    }

    /// <summary>
    /// Rebuilds an existing group from its stored events through the base class; none of the
    /// command asserts run on this path.
    /// </summary>
    public Workgroup(IEnumerable<IEvent> events, int streamVersion)
        : base(events, streamVersion)
    {
    }

    /// <summary>
    /// Returns true when a member event is applied and false when the collaborator is already a
    /// member. The first member skips the editor check, because nobody is a member yet; for
    /// example, on a new group editor X may add X. After that, a non-member editor throws
    /// OnlyMembersCanAddAnotherMembers.
    /// </summary>
    public bool AddMember(Id<User> editorId, ICollaborator collaborator)
    {
        bool AddingFirstMember() => _members.Count == 0;

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));
        
        if (AddingFirstMember())
        {
            // The event carries IsVirtualUser so that its handler can also fill
            // _virtualMembersIds.
            Apply(new WorkgroupMemberAddedV2(Id, editorId, collaborator.UserId, collaborator.IsVirtualUser));
            return true;
        }

        // The editor check comes before the duplicate check, so a non-member "adding" an existing
        // member still throws.
        Assert.True<OnlyMembersCanAddAnotherMembers>(IsUserMember(editorId),
            $"User {editorId} is not allowed to manage members of group {Id}");

        if (_members.Contains(collaborator.UserId))
        {
            return false;
        }

        Apply(new WorkgroupMemberAddedV2(Id, editorId, collaborator.UserId, collaborator.IsVirtualUser));
        return true;
    }

    /// <summary>
    /// Adds a real user with no editor check; invitationId and invitationCode are only carried into
    /// the event. An existing member returns without an event, and the handler never marks the
    /// joiner as virtual.
    /// </summary>
    public void Join(User user, string invitationId, string invitationCode)
    {
        Assert.False<RealCollaboratorRequired>(user.IsVirtual);
        
        if (_members.Contains(user.Id))
        {
            return;
        }
        
        Apply(new WorkgroupMemberJoinedV1(Id, user.Id, invitationId, invitationCode));
    }

    /// <summary>
    /// Swaps a virtual member for the real collaborator it was converted into. The collaborator
    /// checks compare collaborator ids, while the membership checks and the event use user ids. The
    /// virtual user must be in both _members and _virtualMembersIds.
    /// </summary>
    public void ReplaceVirtualMember(
        Id<User> editorUserId,
        ICollaborator virtualMemberCollaborator,
        ICollaborator collaborator)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(virtualMemberCollaborator, nameof(virtualMemberCollaborator));
        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));
        Assert.False<NonVirtualCollaboratorRequired>(collaborator.IsVirtualUser, collaborator.Id);
        Assert.True<ConvertedCollaboratorRequired>(virtualMemberCollaborator.HasBeenConvertedToReal, virtualMemberCollaborator.Id);
        Assert.True<MatchingCollaboratorRequired>(virtualMemberCollaborator.RealCollaboratorId == collaborator.Id,
            virtualMemberCollaborator.Id, collaborator.Id);
        Assert.True<WorkgroupMemberRequired>(_members.Contains(virtualMemberCollaborator.UserId),
            $"{virtualMemberCollaborator.UserId} is not a member of workgroup {Id}");
        Assert.True<VirtualMemberRequired>(_virtualMembersIds.Contains(virtualMemberCollaborator.UserId),
            virtualMemberCollaborator.UserId);
        
        Apply(new VirtualWorkgroupMemberReplacedV1(editorUserId, Id, virtualMemberCollaborator.UserId,
            collaborator.UserId));
    }

    /// <summary>
    /// The real member is appended at the end, unless already a member, so the virtual member's
    /// position in the list is lost.
    /// </summary>
    private void When(VirtualWorkgroupMemberReplacedV1 memberReplaced)
    {
        _members.Remove(memberReplaced.VirtualMemberUserId);
        _virtualMembersIds.Remove(memberReplaced.VirtualMemberUserId);
        // If the real user has already joined, the add is skipped, so the list holds no duplicate
        // and the replacement only drops the virtual member.
        if (!_members.Contains(memberReplaced.RealMemberUserId))
        {
            _members.Add(memberReplaced.RealMemberUserId);
        }
    }

    /// <summary>
    /// Membership and name validity are checked before the comparison, so an invalid name throws
    /// even when nothing would change. The comparison is ordinal, so "team" to "Team" counts as a
    /// change. The event records both the old and the new name.
    /// </summary>
    public bool ChangeName(Id<User> editorId, string name)
    {
        Assert.True<OnlyMembersCanChangeName>(IsUserMember(editorId),
            $"User {editorId} is not allowed to change name of workgroup {Id}");
        Assert.True<InvalidWorkgroupName>(IsValidGroupName(name), name);

        if (string.CompareOrdinal(this.Name, name) == 0)
        {
            return false;
        }

        Apply(new WorkgroupNameChangedV1(editorId, Id, this.Name, name));
        return true;
    }
    
    /// <summary>
    /// Returns false for a target that is not a member. A real target is refused only when exactly
    /// one real member is left, and virtual targets skip that check. For example, with A and B real
    /// and V virtual, removing A works, removing B after that throws, and V can go at any time.
    /// </summary>
    public bool RemoveMember(Id<User> editorId, ICollaborator collaborator)
    {
        Assert.True<OnlyMembersCanRemoveMembers>(IsUserMember(editorId),
            $"User {editorId} is not allowed to remove members in group {Id}");
        
        if (!IsUserMember(collaborator.UserId))
        {
            return false;
        }

        if (!collaborator.IsVirtualUser)
        {
            Assert.False<LastMemberCannotBeRemoved>(HasOnlyOneRealMember(),
                $"User {collaborator.UserId} is the last real member in group {Id} and cannot be removed");
        }
        
        Apply(new WorkgroupMemberRemovedV2(Id, editorId, collaborator.UserId, collaborator.IsVirtualUser));
        return true;
    }

    /// <summary>
    /// An already deleted group returns false before any check, even for a non-member. The handler
    /// sets IsDeleted and removes only the editor from _members, so other entries, such as virtual
    /// members, stay listed.
    /// </summary>
    public bool Delete(Id<User> editorId)
    {
        if (IsDeleted)
        {
            return false;
        }
        
        Assert.True<OnlyMemberCanDeleteWorkgroup>(IsUserMember(editorId),
            $"User {editorId} is not a member of workgroup {Id}");
        Assert.True<OnlyLastMemberCanDeleteWorkgroup>(HasOnlyOneRealMember(),
            $"User {editorId} is not the last real member of workgroup {Id}");
        
        Apply(new WorkgroupDeletedV1(Id, editorId));
        return true;
    }

    /// <summary>
    /// Only Id and Name are kept; the avatar color in the event is not stored on the aggregate.
    /// </summary>
    private void When(WorkgroupCreatedV3 workgroupCreated)
    {
        Id = workgroupCreated.Id;
        Name = workgroupCreated.Name;
    }

    private void When(SectionCreatedV1 sectionCreated)
    {
        _usedSectionsIds.Add(sectionCreated.SectionId);
        _existingSectionsIds.Add(sectionCreated.SectionId);
        
        if (sectionCreated.IsEditable)
        {
            _editableSectionsIds.Add(sectionCreated.SectionId);
        }

        if (sectionCreated.IsSortable)
        {
            _sortableSections.Add(sectionCreated.SectionId);
        }
    }

    /// <summary>
    /// Rejects any id used before, including deleted ones, and creates the section as editable and
    /// sortable; CreatedAt is not read here.
    /// </summary>
    public void AddCustomSection(Id<User> creatorId, WorkgroupSection workgroupSection)
    {
        Assert.False<UniqueSectionIdRequired>(_usedSectionsIds.Contains(workgroupSection.Id));
        Apply(new SectionCreatedV1(creatorId, Id, workgroupSection.Id, workgroupSection.Name, true, true));
    }

    /// <summary>
    /// Only editable sections, meaning custom ones not yet deleted, may be renamed, and the name
    /// must not be empty. The aggregate stores no names, so there is no no-change check and a
    /// repeated name applies another event.
    /// </summary>
    public void SetCustomSectionName(
        Id<User> editorId,
        Id<WorkgroupSection> sectionId,
        string name,
        DateTime now)
    {
        Assert.True<EditableSectionRequired>(_editableSectionsIds.Contains(sectionId), sectionId);
        Assert.NotEmpty<ArgumentRequired>(name);
        Apply(new SectionNameSetV1(Id, editorId, sectionId, name, now));
    }

    /// <summary>
    /// The current active and completed sections cannot be deleted. Ids that don't exist or are
    /// already deleted return without an event, so a repeated delete does nothing.
    /// </summary>
    public void DeleteCustomSection(Id<User> editorId, Id<WorkgroupSection> sectionId, DateTime deletedAt)
    {
        Assert.True<PredefinedSectionDeletionForbidden>(ActiveSectionId != sectionId, sectionId);
        Assert.True<PredefinedSectionDeletionForbidden>(CompletedSectionId != sectionId, sectionId);
        
        if (_existingSectionsIds.Contains(sectionId))
        {
            Apply(new SectionDeletedV1(Id, editorId, sectionId, deletedAt));
        }
    }

    public void SetSectionsOrder(Id<User> editorId, IReadOnlyList<Id<WorkgroupSection>> orderedSections)
    {
        // Keeps the caller's order but drops ids outside _sortableSections, so predefined, deleted
        // and unknown ids disappear; for example, with c1 and c2 custom, [c2, active, c1] becomes
        // [c2, c1].
        var sectionsToBeOrdered = new List<Id<WorkgroupSection>>(orderedSections.Count + 2);
        sectionsToBeOrdered.AddRange(orderedSections.Where(_sortableSections.Contains));
        Apply(new SectionsOrderSetV1(Id, sectionsToBeOrdered));
    }

    private void When(ActiveSectionSelectedV1 activeSectionSelectedV1)
    {
        ActiveSectionId = activeSectionSelectedV1.SectionId;
    }
    
    private void When(CompletedSectionSelectedV1 completedSectionSelectedV1)
    {
        CompletedSectionId = completedSectionSelectedV1.SectionId;
    }
    
    /// <summary>
    /// Changes no aggregate state; the new name exists only in the event.
    /// </summary>
    private void When(SectionNameSetV1 sectionNameSet)
    {
    }

    /// <summary>
    /// Removes the id from the editable, sortable and existing sets but leaves it in
    /// _usedSectionsIds.
    /// </summary>
    private void When(SectionDeletedV1 sectionDeleted)
    {
        if (_editableSectionsIds.Contains(sectionDeleted.SectionId))
        {
            _editableSectionsIds.Remove(sectionDeleted.SectionId);
        }
        
        if (_sortableSections.Contains(sectionDeleted.SectionId))
        {
            _sortableSections.Remove(sectionDeleted.SectionId);
        }
        
        _existingSectionsIds.Remove(sectionDeleted.SectionId);
    }

    /// <summary>
    /// Changes no aggregate state; the order exists only in the event.
    /// </summary>
    private void When(SectionsOrderSetV1 sectionsOrdered)
    {
    }

    private void When(WorkgroupDeletedV1 workgroupDeleted)
    {
        IsDeleted = true;
        _members.Remove(workgroupDeleted.EditorId);
    }

    /// <summary>
    /// Virtual members also enter _virtualMembersIds, so they don't count as real in
    /// HasOnlyOneRealMember.
    /// </summary>
    private void When(WorkgroupMemberAddedV2 memberAdded)
    {
        _members.Add(memberAdded.MemberUserId);
        if (memberAdded.IsMemberVirtual)
        {
            _virtualMembersIds.Add(memberAdded.MemberUserId);
        }
    }
    
    private void When(WorkgroupMemberJoinedV1 memberJoined)
    {
        _members.Add(memberJoined.MemberUserId);
    }
    
    /// <summary>
    /// Changes no aggregate state.
    /// </summary>
    private void When(WorkgroupMemberRoleChangedV1 memberRoleChanged)
    {
    }

    /// <summary>
    /// Returns the attached list id if there is one; otherwise it joins the section and workgroup
    /// ids with '@', so section s1 in workgroup w1 with no list gives s1@w1.
    /// </summary>
    public Id<IssuesList> GetSectionOrderListId(Id<WorkgroupSection> sectionId)
    {
        if (_sectionsListsIds.TryGetValue(sectionId, out Id<IssuesList> issuesListId))
        {
            return issuesListId;
        }

        return $"{sectionId.Value}@{Id.Value}";
    }

    /// <summary>
    /// Throws InvalidOperation for a null argument or one from another workgroup. An explicit
    /// section wins; otherwise Resolved issues map to the completed section and every other state
    /// maps to the active one, and the list id then comes from GetSectionOrderListId.
    /// </summary>
    public Id<IssuesList> GetIssueOrderListId(IProvideIssueWorkgroupSectionData issueWorkgroup)
    {
        Assert.True<InvalidOperation>(issueWorkgroup?.WorkgroupId == Id, "Invalid workgroup");
        
        Id<WorkgroupSection>? sectionId = issueWorkgroup.WorkgroupSectionId
                                          ?? (issueWorkgroup.State == IssueState.Resolved ? CompletedSectionId : ActiveSectionId);
        return GetSectionOrderListId(sectionId.Value);
    }
    
    private void When(WorkgroupNameChangedV1 nameChanged)
    {
        Name = nameChanged.NewName;
    }

    /// <summary>
    /// Marked obsolete and changes no state.
    /// </summary>
    [Obsolete]
    private void When(WorkgroupIssueAssigneeInvitationCreatedV2 invitationCreated)
    {
    }

    /// <summary>
    /// Changes no aggregate state.
    /// </summary>
    private void When(WorkgroupIssuesListAttachedV1 issuesListAttachedV1)
    {
        
    }

    /// <summary>
    /// Uses the flag recorded in the event, not a lookup, to decide whether to drop the id from the
    /// virtual set.
    /// </summary>
    private void When(WorkgroupMemberRemovedV2 memberRemoved)
    {
        _members.Remove(memberRemoved.RemovedMemberUserId);
        if (memberRemoved.IsMemberVirtual)
        {
            _virtualMembersIds.Remove(memberRemoved.RemovedMemberUserId);
        }
    }
    
    /// <summary>
    /// A name needs at least one non-whitespace character and at most 100 characters; "  " fails,
    /// and so does a 101-character name.
    /// </summary>
    private static bool IsValidGroupName(string name)
    {
        return !string.IsNullOrWhiteSpace(name) && name.Length <= 100;
    }

    /// <summary>
    /// Except yields distinct values, so a duplicated id counts once. For example, members A, V and
    /// B with V virtual give {A, B}, count 2, so the result is false. The result is also false when
    /// no real member is left.
    /// </summary>
    public bool HasOnlyOneRealMember()
    {
        return _members.Except(_virtualMembersIds).Count() == 1;
    }

    public bool IsUserMember(Id<User> userId)
    {
        return _members.Contains(userId);
    }

    /// <summary>
    /// A section takes one list. Attaching the same list id again is accepted and applies another
    /// event, while a different id throws IssuesListAlreadyAttached.
    /// </summary>
    public void SetSectionIssuesList(Id<User> userId, Id<WorkgroupSection> sectionId, IssuesList list, DateTime setAt)
    {
        if (_sectionsListsIds.TryGetValue(sectionId, out Id<IssuesList> issuesListId))
        {
            Assert.True<IssuesListAlreadyAttached>(list.Id == issuesListId, sectionId);
        }
        
        Apply(new SectionIssuesListAttachedV1(Id, userId, sectionId, list.Id, list.Name, setAt));
    }

    private void When(SectionIssuesListAttachedV1 issuesListAttached)
    {
        // The indexer assignment lets a repeated attach overwrite the entry, where Add would
        // throw.
        _sectionsListsIds[issuesListAttached.SectionId] = issuesListAttached.ListId;
    }

    /// <summary>
    /// Requires membership; the path is carried only by the event and is not stored on the
    /// aggregate.
    /// </summary>
    public void SetAvatarPath(Id<User> editorUserId, string avatarPath)
    {
        Assert.True<WorkgroupMemberRequired>(IsUserMember(editorUserId), $"{editorUserId} is not a member of workgroup {Id}");
        Apply(new WorkgroupAvatarPathSetV1(Id, editorUserId, avatarPath));
    }

    private void When(WorkgroupAvatarPathSetV1 avatarPathSet)
    {
    }
}
