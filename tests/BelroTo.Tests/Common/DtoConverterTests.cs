/*
 * Serialises a container holding a grave prop and reads it back through the transaction action
 * converter, checking that the nested argument and prop-logic come back as their concrete types
 * with the prop's id.
 */
using BelroTo.Common;
using Newtonsoft.Json;
using Xunit;

namespace BelroTo.Tests.Common
{
	public class DtoConverterTests
	{
		[Fact]
		public void TransactionContainerReadsBackWhatItWrites()
		{
			var written = JsonConvert.SerializeObject(new TransactionActionContainer
			{
				Type = TransactionActionType.CreateProp,
				Dto = new TransactionPropObjectArgument
				{
					PropObject = new PropObjectDto { Id = 42, PropLogic = new PropLogicDto { Type = PropLogicType.Grave, Dto = new GravePropDto() } }
				}
			});

			var read = JsonConvert.DeserializeObject<TransactionActionContainer>(written, AbstractGenericDtoConverter.TrasactionActionConverter);

			var argument = Assert.IsType<TransactionPropObjectArgument>(read.Dto);
			Assert.Equal(42, argument.PropObject.Id);
			Assert.IsType<GravePropDto>(argument.PropObject.PropLogic.Dto);
		}
	}
}
