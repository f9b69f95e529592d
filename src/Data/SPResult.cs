/*
 * Pairs a procedure's result data with a Retour text.
 */
namespace DrawLogo.Data
{
    public class SPResult<TData>
    {
        public TData Data { get; set; }
        public string Retour { get; set; }
    }
}
