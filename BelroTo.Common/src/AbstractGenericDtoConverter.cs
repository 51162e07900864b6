/*
 * Reads tagged JSON containers back into typed payloads. Each container is a JSON object: its "tp"
 * value picks a payload class from a tag-to-class dictionary, and its "do" value is then
 * deserialized as that class. The non-generic class holds one shared converter per container kind,
 * each built from a ConvertersHelper dictionary. GenericDtoSerializer bundles two of those
 * converters into a single serializer instance. Writing is not supported, so these converters only
 * take part in reads.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common.Master.Dto.Epic.Events;

namespace BelroTo.Common
{
    /// <summary>
    /// Ready-made converters, one per container type. The static fields are created the first time
    /// this class is touched, and every reader shares the same instances.
    /// </summary>
    public class AbstractGenericDtoConverter
    {
        public static AbstractGenericDtoConverter<PropLogicType, AbstractPropDto, PropLogicDto> PropLogicConverter = new AbstractGenericDtoConverter<PropLogicType, AbstractPropDto, PropLogicDto>(ConvertersHelper.PropTypes);
        public static AbstractGenericDtoConverter<EpicAiOrderType, AbstractOrderDto, BotOrderDto> BotOrderConverter = new AbstractGenericDtoConverter<EpicAiOrderType, AbstractOrderDto, BotOrderDto>(ConvertersHelper.BotOrderTypes);
        public static AbstractGenericDtoConverter<ArmyOrderType, AbstractArmyOrderDto, ArmyOrderDto> ArmyOrderConverter = new AbstractGenericDtoConverter<ArmyOrderType, AbstractArmyOrderDto, ArmyOrderDto>(ConvertersHelper.ArmyOrderTypes);
        public static AbstractGenericDtoConverter<EpicEventType, AbstractEpicEventDto, EpicEventDto> EpicEventConverter = new AbstractGenericDtoConverter<EpicEventType, AbstractEpicEventDto, EpicEventDto>(ConvertersHelper.EpicEventTypes);
        public static AbstractGenericDtoConverter<GameEventType, AbstractEventDto, EventDto> EventConverter = new AbstractGenericDtoConverter<GameEventType, AbstractEventDto, EventDto>(ConvertersHelper.EventTypes);
        public static AbstractGenericDtoConverter<TransactionActionType, AbstractTransactionActionArguments, TransactionActionContainer> TrasactionActionConverter = new AbstractGenericDtoConverter< TransactionActionType, AbstractTransactionActionArguments, TransactionActionContainer>(ConvertersHelper.TransactionActionTypes);
    }

    /// <summary>
    /// Rebuilds a container whose "do" property holds a payload of a class chosen by the sibling
    /// "tp" tag, the names AbstractGenericDtoContainer is written with.
    /// </summary>
    public class AbstractGenericDtoConverter<TType, TDto, TContainer> : JsonConverter
        where TContainer : AbstractGenericDtoContainer<TType, TDto>, new()
    {
        /// <summary>
        /// Tag-to-class map. The dictionary reference passed in is kept as is, so later changes to
        /// that dictionary affect reads.
        /// </summary>
        private readonly Dictionary<TType, Type> _types;
        
        public AbstractGenericDtoConverter(Dictionary<TType, Type> types)
        {
            _types = types;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only reads are supported. The "tp" tag picks the concrete payload class from the
        /// dictionary, and the "do" object is deserialized as that class.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null container instead of an exception.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            
            var jObject = JObject.Load(reader);

            // The tag must be read first because it selects the payload class. A JSON object with
            // no "tp" property fails here.
            var dtoContainer = new TContainer()
            {
                Type = jObject["tp"].ToObject<TType>()
            };
            
            // The payload text is deserialized again with the prop-logic converter, so a
            // PropLogicDto nested inside any payload is also rebuilt by its tag. Other container
            // kinds nested in a payload get no converter on this call. A tag that is not in the
            // dictionary throws KeyNotFoundException.
            dtoContainer.Dto = (TDto)JsonConvert.DeserializeObject(jObject["do"].ToString(), _types[dtoContainer.Type], AbstractGenericDtoConverter.PropLogicConverter);

            return dtoContainer;
        }
        
        /// <summary>
        /// This is an exact type match, so a subclass of TContainer is not claimed by this
        /// converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TContainer);
        }
    }
    
    
    /// <summary>
    /// Single shared serializer whose Converters list holds the prop-logic and transaction-action
    /// converters, so it can read PropLogicDto and TransactionActionContainer values.
    /// </summary>
    public class GenericDtoSerializer : JsonSerializer
    {
        public static readonly GenericDtoSerializer Instance = new GenericDtoSerializer();
        private readonly JsonConverterCollection _converters;

        private GenericDtoSerializer()
        {
            _converters = new JsonConverterCollection
            {
                AbstractGenericDtoConverter.PropLogicConverter,
                AbstractGenericDtoConverter.TrasactionActionConverter
            };
        }

        public override JsonConverterCollection Converters => _converters;
    }
}
