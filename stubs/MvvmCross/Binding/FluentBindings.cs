// Stand-in for MvvmCross's fluent bindings: For(...).To(...).WithConversion(...) described in code.
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// Collects bindings of one owner's views to its data context of type TSource; Apply
    /// registers them in the owner's binding context.
    /// </summary>
    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner owner;
        private readonly List<MvxBaseFluentBindingDescription> descriptions = new();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TChild, TSource> Bind<TChild>(TChild target) where TChild : class
        {
            var description = new MvxFluentBindingDescription<TChild, TSource>(owner, target);
            descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            foreach (var description in descriptions)
                description.Apply();
        }
    }

    /// <summary>
    /// One binding being described; it is applied once, by itself or by its set.
    /// </summary>
    public abstract class MvxBaseFluentBindingDescription
    {
        private readonly IMvxBindingContextOwner owner;
        private readonly object target;
        private bool applied;

        protected MvxBaseFluentBindingDescription(IMvxBindingContextOwner owner, object target)
        {
            this.owner = owner;
            this.target = target;
        }

        protected MvxBindingDescription Description { get; } = new();

        public void Apply()
        {
            if (applied)
                return;
            applied = true;
            owner.BindingContext.RegisterBinding(target, new MvxFullBinding(target, Description));
        }
    }

    /// <summary>
    /// Offers only For, To by expression and WithConversion with a converter instance, so every
    /// binding keeps the default mode; the MvvmCross description also has To by string, OneWay,
    /// TwoWay and OneTime, fallback values and converters by name.
    /// </summary>
    public class MvxFluentBindingDescription<TTarget, TSource> : MvxBaseFluentBindingDescription where TTarget : class
    {
        public MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target) : base(owner, target)
        {
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetMember)
        {
            Description.TargetName = MvxBindingExpressions.TargetName(targetMember);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetName)
        {
            Description.TargetName = targetName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePath)
        {
            Description.SourcePath = MvxBindingExpressions.SourcePath(sourcePath);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            Description.Converter = converter;
            Description.ConverterParameter = converterParameter;
            return this;
        }
    }

    /// <summary>
    /// A single binding whose source type is given by To.
    /// </summary>
    public class MvxFluentBindingDescription<TTarget> : MvxBaseFluentBindingDescription where TTarget : class
    {
        public MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target) : base(owner, target)
        {
        }

        public MvxFluentBindingDescription<TTarget> For(Expression<Func<TTarget, object>> targetMember)
        {
            Description.TargetName = MvxBindingExpressions.TargetName(targetMember);
            return this;
        }

        public MvxFluentBindingDescription<TTarget> To<TSource>(Expression<Func<TSource, object>> sourcePath)
        {
            Description.SourcePath = MvxBindingExpressions.SourcePath(sourcePath);
            return this;
        }
    }

    internal static class MvxBindingExpressions
    {
        /// <summary>
        /// x => x.Text gives "Text"; x => x.BindClick() (a method named Bind&lt;Name&gt;) gives "Click".
        /// </summary>
        public static string TargetName(LambdaExpression expression)
        {
            var body = Unwrap(expression.Body);
            if (body is MemberExpression member)
                return member.Member.Name;
            if (body is MethodCallExpression call && call.Method.Name.StartsWith("Bind", StringComparison.Ordinal) && call.Method.Name.Length > 4)
                return call.Method.Name.Substring(4);
            throw new ArgumentException($"Cannot bind to '{expression}'");
        }

        /// <summary>
        /// x => x.A.B gives "A.B"; x => x gives "" (the data context itself).
        /// </summary>
        public static string SourcePath(LambdaExpression expression)
        {
            var names = new List<string>();
            var body = Unwrap(expression.Body);
            while (body is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                body = Unwrap(member.Expression);
            }

            // Only chains of members are accepted here; the MvvmCross parser also takes indexers
            // such as x => x.Items[0], which this stub rejects with an ArgumentException.
            if (body is not ParameterExpression)
                throw new ArgumentException($"Cannot bind from '{expression}'");
            return string.Join(".", names);
        }

        private static Expression Unwrap(Expression expression)
        {
            while (expression is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary)
                expression = unary.Operand;
            return expression;
        }
    }
}
