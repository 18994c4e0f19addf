/*
 * Defines a single-method port that converts one input value into an output.
 */
namespace DG.EA.BL.Sales.ports {
    interface InPlaceMap<in TIn, out TOut> {
        TOut InPlaceMap(TIn input);

    }
}
