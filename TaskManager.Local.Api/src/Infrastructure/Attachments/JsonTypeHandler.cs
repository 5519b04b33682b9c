/*
 * A Dapper type handler that writes a value into a parameter as JSON text and reads column text
 * back into the requested type with Newtonsoft.Json.
 */
using System;
using System.Data;
using Dapper;
using Newtonsoft.Json;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class JsonTypeHandler : SqlMapper.ITypeHandler
{
	public void SetValue(IDbDataParameter parameter, object? value)
	{
		parameter.Value = JsonConvert.SerializeObject(value);
	}

	public object? Parse(Type destinationType, object value)
	{
		return JsonConvert.DeserializeObject(value as string, destinationType);
	}
}
