/*
 * Exception whose message names the missing property and its stream.
 */
namespace TaskManager.EventSourcing.Store;

public class PropertyNotMapped(string propertyName, string streamName)
	: Exception($"lookupProperties do not contain property {propertyName} for stream {streamName}");
