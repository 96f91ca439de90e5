using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rallania.Forms.Constraints {
  /// <summary>
  /// A RelativeLayout X constraint that places a view Offset units after the right edge of the
  /// view named Other.
  /// </summary>
  public class PositionRightOf : IMarkupExtension<Constraint> {
    public string Other { get; set; }
    public double Offset { get; set; }

    public Constraint ProvideValue(IServiceProvider serviceProvider) {
      var referenceProvider = (IReferenceProvider)serviceProvider.GetService(typeof(IReferenceProvider));
      var other = (View)referenceProvider.FindByName(Other);
      return Constraint.RelativeToView(other, (parent, view) => view.X + view.Width + Offset);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) {
      return ProvideValue(serviceProvider);
    }
  }
}
