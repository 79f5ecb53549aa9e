/*
 * Pairs an integer Id with an untyped Value of any kind.
 */
namespace DigicertIntegration.DTOs
{
    public class ValueId
    {
        public int Id { get; set; }
        public object Value { get; set; }
    }

}
