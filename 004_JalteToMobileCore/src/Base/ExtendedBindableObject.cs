/*
 * Lets bindable objects raise PropertyChanged from a lambda such as () => Name instead of a string
 * literal. The lambda body is read as a member access, unwrapping a conversion node first, and
 * that member's name is passed to OnPropertyChanged.
 */
#region using

using JalteTo.Mobile.Core.Exceptions;
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Base
{
	public abstract class ExtendedBindableObject : BindableObject
	{
        #region Methods

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression memberExpression;
            var lambda = (LambdaExpression)expression;

            // A Convert node wraps the member when its type differs from T, for example a value
            // type read as object.
            if (lambda.Body is UnaryExpression)
            {
                memberExpression = (MemberExpression)((UnaryExpression)lambda.Body).Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }

            return memberExpression.Member;
        }

        #endregion
    }
}
