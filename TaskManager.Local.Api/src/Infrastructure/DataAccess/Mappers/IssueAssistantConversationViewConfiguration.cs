/*
 * Maps the issue assistant conversation message read model onto
 * view_issue_assistant_conversation_messages, keyed by ViewId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

class IssueAssistantConversationViewConfiguration : IEntityTypeConfiguration<IssueAssistantConversationMessagesView>
{
    public void Configure(EntityTypeBuilder<IssueAssistantConversationMessagesView> builder)
    {
        builder.ToTable("view_issue_assistant_conversation_messages");
        builder.HasKey(x => x.ViewId);
        // Message is stored through StoreAsJson with storeType set to true, the same call used for
        // the inbox vnext Data property.
        builder.Property(x => x.Message).StoreAsJson(storeType: true);
    }
}
