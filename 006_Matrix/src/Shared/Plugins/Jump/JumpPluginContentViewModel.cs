/*
 * Content view model for JumpConfiguration that passes its optional query, includes and
 * NoSetCurrent flag unchanged to VMPluginContent, or uses the parameterless base constructor.
 */
namespace Matrix.Shared.Plugins.Jump
{
	using System;

	using Matrix.Shared.Models;
	using Matrix.Shared.ViewModels;

	public class JumpPluginContentViewModel : VMPluginContent<JumpConfiguration>
	{
		#region Constructors

		public JumpPluginContentViewModel()
		{
		}

	    public JumpPluginContentViewModel(System.Linq.Expressions.Expression<Func<Models.Content, bool>> query = null, Includes<Models.Content> Includes = null, bool NoSetCurrent = false)
	        : base(query, Includes, NoSetCurrent)
	    {
	    }
	    #endregion

	   
	}
}
