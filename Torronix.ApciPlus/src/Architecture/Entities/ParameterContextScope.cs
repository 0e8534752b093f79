namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// The numeric values are explicit, so they must stay fixed.
  /// </summary>
  public enum ParameterContextScope
  {
    /// <summary>
    /// This context has the scope of both validating values without passing the points of
    /// ValidationDisplayableFault, and displaying
    /// all relations given the actual context.
    /// </summary>
    Both = 0,
    /// <summary>
    /// This context has the scope of only application of display conditions. This context
    /// has much fewer usages and the scope has been included during the ApciPlus v1.x
    /// development only to avod overhead in the context creation where the separated cases
    /// have been strongly encouraged by architectural choice of how the NSD is represented
    /// in memory. Let the scope have these options to better express the intended use in
    /// the new discussed context scheme to be used in the asynchronous parameter validation.
    /// </summary>
    Display = 1,
    /// <summary>
    /// This context has the scope of only performing validation as much as desired given
    /// the ValidationDisplayableFault option. Note that a certain validation upon setting
    /// of a parameter should never be performed (subset limit errors) as the semantic would
    /// be distorted.
    /// </summary>
    Validation = 2,

    /// <summary>
    /// Other names of Both: display conditions with parameter coupling, and validation with parameter relations.
    /// </summary>
    Complete = Both,
    All = Both,

    /// <summary>
    /// Other name of Display: display conditions, which follow the coupling of parameters.
    /// </summary>
    ParameterCoupling = Display,

    /// <summary>
    /// Other name of Validation: validation against the min/max relations of parameters.
    /// </summary>
    ParameterRelation = Validation,
  }
}
