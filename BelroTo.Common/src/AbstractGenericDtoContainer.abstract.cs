/*
 * Lets an object describe itself as a tagged container. Map creates a new TContainer, copies the
 * subclass's Type into it, and fills its Dto from MapDto.
 */
namespace BelroTo.Common
{
    public abstract class AbstractGenericEntity<TType, TDto, TContainer>
        where TContainer: AbstractGenericDtoContainer<TType, TDto>, new()
    {
        public abstract TType Type { get; }

        public abstract TDto MapDto();

        public TContainer Map()
        {
            return new TContainer()
            {
                Type = Type,
                Dto = MapDto()
            };
        }
    }
}
