/*
 * Produces 64-bit, time-ordered ids through the IdGen library. It uses a fixed UTC epoch, the
 * given generator id and a bit layout that splits each id into timestamp, generator and sequence
 * parts. Next asks the IdGenerator built in the constructor for a new id, and ToString reports
 * capacity and wraparound figures derived from that layout.
 */
using IdGen;

namespace TaskManager.Common.IdGeneration;

/// <summary>
/// Id generator synonymous to https://github.com/boundary/flake
/// </summary>
public class FlakeIdentifierGenerator : IGenerateIdentifier
{
	private readonly int _generatorId;
	private readonly IdStructure _config;
	private readonly IdGenerator _generator;

	/// <summary>
	/// The default layout of 42 timestamp, 11 generator and 10 sequence bits allows 2048 generator
	/// ids (0 to 2047) and 1024 ids per generator per tick.
	/// </summary>
	public FlakeIdentifierGenerator(int generatorId) : this(generatorId, new IdStructure(42, 11, 10))
	{
	}

	public FlakeIdentifierGenerator(int generatorId, IdStructure config)
	{
		_generatorId = generatorId;
		_config = config;

		var epoch = new DateTime(2018, 4, 1, 0, 0, 0, DateTimeKind.Utc);
		// With SpinWait, CreateId waits for the next tick instead of failing when a tick's
		// sequence numbers run out.
		var options = new IdGeneratorOptions(
			config,
			new DefaultTimeSource(epoch),
			SequenceOverflowStrategy.SpinWait);

		_generator = new IdGenerator(generatorId, options);
	}

	public long Next()
	{
		return _generator.CreateId();
	}

	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();

		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Generator id:         : {_generatorId}");
		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Generator type:       : {GetType().Name}");
		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Max. generators       : {_config.MaxGenerators}");
		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Id's/ms per generator : {_config.MaxSequenceIds}");
		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Id's/ms total         : {_config.MaxGenerators * _config.MaxSequenceIds}");
		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Wraparound interval   : {_config.WraparoundInterval(_generator.Options.TimeSource)}");
		sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Wraparound date       : {_config.WraparoundDate(_generator.Options.TimeSource.Epoch, _generator.Options.TimeSource):O}");

		return sb.ToString();
	}
}
