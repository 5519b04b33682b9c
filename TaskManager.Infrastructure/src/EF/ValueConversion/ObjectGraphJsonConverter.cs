/*
 * Builds the Newtonsoft.Json settings for an EF Core converter that stores T as a JSON string. The
 * settings write type names for every object and allow non-public parameterless constructors.
 * Their resolver takes public and non-public instance properties and makes properties with
 * non-public setters writable. The static constructor builds the settings once for each closed T.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace TaskManager.Infrastructure.EF.ValueConversion;

public partial class ObjectGraphJsonConverter<T> : ValueConverter<T, string> where T : class, new()
{
	private static readonly JsonSerializerSettings Settings;

	static ObjectGraphJsonConverter()
	{
		Settings = new JsonSerializerSettings();
		Settings.TypeNameHandling = TypeNameHandling.All;
		Settings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
		Settings.ContractResolver = new PrivateResolver();
	}

	private class PrivateResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			// Only properties are collected, public or not; fields are not part of the contract.
			return type.GetProperties(
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Select(p => CreateProperty(p, memberSerialization))
				.ToList();
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var prop = base.CreateProperty(member, memberSerialization);
			// The base marks a property read-only when its setter is not public;
			// GetSetMethod(true) also finds private setters, so such properties are still filled
			// on deserialization.
			if (!prop.Writable)
			{
				var property = member as PropertyInfo;
				if (property?.GetSetMethod(true) != null) prop.Writable = true;
			}

			return prop;
		}
	}
}
