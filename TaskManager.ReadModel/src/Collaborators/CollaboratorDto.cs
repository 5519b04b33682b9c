/*
 * Builds the collaborator read shape used by the collaborator queries: Query left-joins
 * collaborator view rows to user alias rows on UserId and projects each pair into a
 * CollaboratorDto, and Map then turns a DTO into the CollaboratorData the queries return.
 * MapToContact wraps that result for contact use. Callers add their Where to the IQueryable from
 * Query before the mapping Select, so the filter stays part of the database query.
 */
using TaskManager.ReadModel.Contacts;

namespace TaskManager.ReadModel.Collaborators;

using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Users.Views;
using Views;

public class CollaboratorDto
{
    public string OwnerUserId { get; set; }
    public string CollaboratorId { get; set; }
    public string UserId { get; set; }
    public string DisplayName { get; set; }
    public string OriginalDisplayName { get; set; }
    public string ShortName { get; set; }
    public string AvatarPath { get; set; }
    public string Alias { get; set; }
    public string EmailAddress { get; set; }
    public bool IsVirtualUser { get; set; }
    public string AvatarVariant { get; set; }
    public bool IsConverted { get; set; }
    /// <summary>
    /// Starts as an empty list so a DTO built by hand never has a null list; Query overwrites it
    /// with the view's value.
    /// </summary>
    public List<string> AdditionalEmails { get; set; } = new List<string>();
    public bool WasInvited { get; set; }
    public DateTime? InvitationProposalSnoozedAt { get; set; }
    public bool IsVerified { get; set; }
    public bool IsRemoved { get; set; }
    public bool IsDeleted { get; set; }
    public string EditorUserId { get; set; }

    /// <summary>
    /// GroupJoin followed by SelectMany over DefaultIfEmpty is the LINQ left outer join: a
    /// collaborator with no alias still gives one row with Alias null, while one with two alias
    /// rows gives two rows that differ only in Alias.
    /// </summary>
    public static IQueryable<CollaboratorDto> Query(
        IQueryable<CollaboratorViewItem> collaborators,
        IQueryable<UsersAliasesView> usersAliases)
    {
        // A null collaborator projects to null rather than a DTO, matching Map's null check.
        return collaborators
            .GroupJoin(
                usersAliases,
                collaborator => collaborator.UserId,
                alias => alias.UserId,
                (collaborator, aliases) => new {collaborator, aliases}
            )
            .SelectMany(
                x => x.aliases.DefaultIfEmpty(),
                (x, alias) => x.collaborator == null ? null : new CollaboratorDto
                {
                    OwnerUserId = x.collaborator.OwnerUserId,
                    CollaboratorId = x.collaborator.CollaboratorId,
                    UserId = x.collaborator.UserId,
                    DisplayName = x.collaborator.DisplayName,
                    OriginalDisplayName = x.collaborator.OriginalDisplayName,
                    ShortName = x.collaborator.ShortName,
                    AvatarPath = x.collaborator.AvatarPath,
                    Alias = alias != null ? alias.Alias : null,
                    EmailAddress = x.collaborator.EmailAddress,
                    IsVirtualUser = x.collaborator.IsVirtualUser,
                    AvatarVariant = x.collaborator.AvatarVariant,
                    WasInvited = x.collaborator.WasInvited,
                    InvitationProposalSnoozedAt = x.collaborator.InvitationProposalSnoozedAt,
                    IsVerified = x.collaborator.IsVerified,
                    AdditionalEmails = x.collaborator.AdditionalEmails,
                    IsRemoved = x.collaborator.IsRemoved,
                    IsDeleted = x.collaborator.IsDeleted,
                    EditorUserId = x.collaborator.EditorUserId,
                    IsConverted = x.collaborator.IsConverted,
                }
            );
    }

    /// <summary>
    /// Copies the DTO field by field; EmailAddress becomes Email, while OwnerUserId and IsConverted
    /// are not carried into CollaboratorData.
    /// </summary>
    public static CollaboratorData Map(CollaboratorDto contact)
    {
        // Null in gives null out, so Map can sit behind FirstOrDefault or the null projection in
        // Query.
        if (contact == null) return null;

        return new CollaboratorData
        {
            Alias = contact.Alias,
            CollaboratorId = contact.CollaboratorId,
            DisplayName = contact.DisplayName,
            OriginalDisplayName = contact.OriginalDisplayName,
            UserId = contact.UserId,
            ShortName = contact.ShortName,
            IsVirtualUser = contact.IsVirtualUser,
            Email = contact.EmailAddress,
            AvatarPath = contact.AvatarPath,
            AdditionalEmails = contact.AdditionalEmails,
            AvatarVariant = contact.AvatarVariant,
            WasInvited = contact.WasInvited,
            InvitationProposalSnoozedAt = contact.InvitationProposalSnoozedAt,
            IsVerified = contact.IsVerified,
            IsRemoved = contact.IsRemoved,
            IsDeleted = contact.IsDeleted,
            EditorUserId = contact.EditorUserId,
        };
    }
    
    /// <summary>
    /// Wraps the mapped CollaboratorData in a CollaboratorContact; a null DTO yields null rather
    /// than an empty contact.
    /// </summary>
    public static CollaboratorContact MapToContact(CollaboratorDto contact)
    {
        if (contact == null) return null;

        return new CollaboratorContact
        {
            Contact = Map(contact)
        };
    }
}
