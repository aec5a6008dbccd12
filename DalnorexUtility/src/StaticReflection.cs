/*
 * Returns the name of the property, field or method that a lambda refers to, so x => x.Name gives
 * "Name". The public overloads take Func or Action lambdas, optionally called as extensions on an
 * instance, and pass the lambda body to a private resolver. A value-type result appears as a
 * conversion node wrapping the member, and the resolver unwraps it first. MemberName<T>.Get does
 * the same for Func lambdas in a single method.
 */
using System;
using System.Linq.Expressions;

namespace Dalnorex.Utility
{
	public static class StaticReflection
	{
		/// <summary>
		/// instance serves only to infer T, so it may be null.
		/// </summary>
		public static string GetMemberName<T>(this T instance, Expression<Func<T, object>> expression)
		{
			return GetMemberName(expression);
		}

		public static string GetMemberName<T>(Expression<Func<T, object>> expression)
		{
			if (expression == null)
			{
				throw new ArgumentException("The expression cannot be null.");
			}

			return GetMemberName(expression.Body);
		}

		public static string GetMemberName<T>(this T instance, Expression<Action<T>> expression)
		{
			return GetMemberName(expression);
		}

		public static string GetMemberName<T>(Expression<Action<T>> expression)
		{
			if (expression == null)
			{
				throw new ArgumentException("The expression cannot be null.");
			}

			return GetMemberName(expression.Body);
		}

		private static string GetMemberName(Expression expression)
		{
			if (expression == null)
			{
				throw new ArgumentException("The expression cannot be null.");
			}

			if (expression is MemberExpression)
			{
				// Reference type property or field
				var memberExpression = (MemberExpression)expression;
				return memberExpression.Member.Name;
			}

			if (expression is MethodCallExpression)
			{
				// Reference type method
				var methodCallExpression = (MethodCallExpression)expression;
				// Only the method name is returned; arguments, as in x => x.Foo(1), are ignored.
				return methodCallExpression.Method.Name;
			}

			if (expression is UnaryExpression)
			{
				// Property, field of method returning value type
				var unaryExpression = (UnaryExpression)expression;
				return GetMemberName(unaryExpression);
			}

			// A body such as a string constant, x => "s", ends here.
			throw new ArgumentException("Invalid expression");
		}

		private static string GetMemberName(UnaryExpression unaryExpression)
		{
			if (unaryExpression.Operand is MethodCallExpression)
			{
				var methodExpression = (MethodCallExpression)unaryExpression.Operand;
				return methodExpression.Method.Name;
			}

			// Any other operand, such as the boxed constant from x => 5, fails this cast with
			// InvalidCastException.
			return ((MemberExpression)unaryExpression.Operand).Member.Name;
		}
	}

	public static class MemberName<T>
	{
		public static string Get(Expression<Func<T, object>> expression)
		{
			if (expression.Body is MemberExpression)
			{
				return ((MemberExpression)expression.Body).Member.Name;
			}
			else if (expression.Body is UnaryExpression)
			{
				// A boxed method result such as x => x.GetHashCode() is unwrapped here, not in the
				// MethodCall branch, so as yields null and reading Member throws
				// NullReferenceException.
				return (((UnaryExpression)expression.Body).Operand as MemberExpression).Member.Name;
			}
			else if (expression.Body is MethodCallExpression)
			{
				var me = (MethodCallExpression)expression.Body;
				return me.Method.Name;
			}
			throw new ArgumentException("Invalid expression");
		}
	}
}
