// Stand-in for InControl's BindingSource and BindingListenOptions, named by src/InControl/BindingSourceListener.
namespace InControl
{
	public abstract class BindingSource
	{
	}

	public class BindingListenOptions
	{
	}
}
