/*
 * Returns the name of the property a lambda selects, e.g. model.GetPropertyName(m => m.HostName)
 * gives "HostName". The receiver only fixes TModel; converting lambdas and fields throw.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PoweredBy.BA.Helpers;

public static class Extensions
{
	public static string GetPropertyName<TModel, TValue>(this TModel self, Expression<Func<TModel, TValue>> expression)
	{
		if (expression.Body is not MemberExpression memberExpression)
		{
			throw new ArgumentException(string.Format("Invalid expression: {0}", expression.Body));
		}

		if (memberExpression.Member is not PropertyInfo propertyInfo)
		{
			throw new ArgumentException("The lambda expression should point to a valid Property");
		}

		return propertyInfo.Name;
	}
}
