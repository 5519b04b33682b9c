/*
 * Picks one of three mobilization messages at random for the requested notification channel. It
 * builds the message's two string keys from a channel prefix and the chosen number. The user id
 * and display name arguments are not read.
 */
using System;
using System.ComponentModel;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.UsersEngagement;
using TaskManager.Domain.Users;

namespace TaskManager.Application.UsersEngagement;

public class RandomUserMobilizationMessagePool : IUserMobilizationMessagePool
{
	private static readonly Random Rand = new Random();

	public UserMobilizationMessage GetMobilizationMessage(Id<User> userId, ICollaboratorDisplayName displayName,
		UserEngagementNotificationChannel channel)
	{
		// Random.Next excludes its upper bound, so messageNumber is 1, 2 or 3. For example, 2 on
		// the Mobile channel gives "mobile_2" and "M2".
		var messageNumber = Rand.Next(1, 4);
		switch (channel)
		{
			case UserEngagementNotificationChannel.Desktop:
				return new UserMobilizationMessage($"desktop_{messageNumber}", $"D{messageNumber}");
			case UserEngagementNotificationChannel.Mobile:
				return new UserMobilizationMessage($"mobile_{messageNumber}", $"M{messageNumber}");
			default:
				// Any channel other than Desktop or Mobile throws.
				throw new InvalidEnumArgumentException($"No message pool defined for {channel}");
		}
	}
}
