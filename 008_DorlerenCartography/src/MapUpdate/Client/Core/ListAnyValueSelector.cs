/*
 * Returns one bound value when any item of a bound list satisfies a condition written as C# lambda
 * text, and another bound value otherwise. Bindings are ordered list, true value, false value. For
 * each runtime item type the nested ConditionMethod compiles the lambda into an in-memory assembly
 * and calls it through reflection. GetConditionMethod caches those per instance, keyed by type
 * name and condition text, so each pair is compiled once. An empty list gives the false value
 * without compiling anything.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
	public class ListAnyValueSelector : MultiBinding, IMultiValueConverter
	{
		/// <summary>
		/// Wraps one compiled Func of a single parameter type returning bool. The delegate is kept
		/// as object, so PerformTest calls it through the Invoke method of the matching closed Func
		/// type.
		/// </summary>
		private class ConditionMethod
		{
			private MethodInfo InvokeMethodInfo { get; set; }
			private object EvaluationMethod { get; set; }

			public ConditionMethod( Type parameterType, string condition )
			{
				GAssert.IsNotNullOrEmpty( () => condition, "Condition string must not be empty." );

				// For element type System.String and the condition "s => s.Length > 3", the
				// generated field line is "public static Func<string, bool> evalFunc = (s
				// => s.Length > 3);".
				var lambdaText = new StringBuilder();
				lambdaText.AppendLine( "using System;" );
				lambdaText.AppendLine( "namespace GeneratedAtRuntime {" );
				lambdaText.AppendLine( "    public class ConditionEvaluator {" );
				lambdaText.AppendFormat( "        public static Func<{0}, bool> evalFunc = " +
					"({1});\n", GetCSharpTypeName( parameterType ), condition );
				lambdaText.AppendLine( "    }" );
				lambdaText.AppendLine( "}" );

				try
				{
					using( var provider = new Microsoft.CSharp.CSharpCodeProvider() )
					{
						var compilerParameters = new CompilerParameters
						{
							GenerateInMemory = true
						};

						// Every loaded non-dynamic assembly is referenced, so the lambda can use
						// any type the application has already loaded; an assembly whose Location
						// cannot be read is skipped.
						foreach( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
						{
							if( !asm.IsDynamic )
							{
								try
								{
									compilerParameters.ReferencedAssemblies.Add( asm.Location );
								}
								catch
								{
								}
							}
						}

						CompilerResults results = provider.CompileAssemblyFromSource(
							compilerParameters, new[] { lambdaText.ToString() } );

						// All compiler messages are joined into one exception; the outer catch
						// wraps it, so the compiler text ends up in the inner exception.
						if( results.Errors.Count > 0 )
						{
							var errorText = new StringBuilder();

							foreach( CompilerError error in results.Errors )
							{
								errorText.AppendLine( error.ToString() );
								errorText.AppendLine();
							}

							throw new Exception( "Errors occurred while compiling condition: " +
								errorText.ToString() );
						}

						Type type = results.CompiledAssembly.GetType(
							"GeneratedAtRuntime.ConditionEvaluator" );

						// evalFunc is a static field, so it is read with a null instance.
						EvaluationMethod = type.GetField( "evalFunc" ).GetValue( null );

						Type funcType = typeof( Func<,> ).MakeGenericType( parameterType,
							typeof( bool ) );
						InvokeMethodInfo = funcType.GetMethod( "Invoke" );
					}
				}
				catch( Exception ex )
				{
					// Any failure in the steps above, the compile-error exception included,
					// surfaces wrapped in this one.
					throw new Exception( "Could not generate condition evaluation " +
						"method or assembly.", ex );
				}
			}

			/// <summary>
			/// Turns the runtime type into C# source text for the Func type argument in the
			/// generated field.
			/// </summary>
			private static string GetCSharpTypeName( Type type )
			{
				using( var provider = new Microsoft.CSharp.CSharpCodeProvider() )
				{
					return provider.GetTypeOutput( new CodeTypeReference( type ) );
				}
			}

			/// <summary>
			/// The argument must fit the compiled type argument or the reflective call fails; the
			/// delegate's result is unboxed to bool.
			/// </summary>
			public bool PerformTest( object parameter )
			{
				return (bool) ( InvokeMethodInfo.Invoke( EvaluationMethod,
					new[] { parameter } ) );
			}
		}

		public Binding List
		{
			get { return m_list ?? new Binding(); }

			set
			{
				m_list = value;

				BuildBindings();
			}
		}

		public Binding TrueValue
		{
			get { return m_trueValue ?? new Binding(); }

			set
			{
				m_trueValue = value;

				BuildBindings();
			}
		}

		public Binding FalseValue
		{
			get { return m_falseValue ?? new Binding(); }

			set
			{
				m_falseValue = value;

				BuildBindings();
			}
		}

		/// <summary>
		/// Setting Condition does not rebuild the bindings; the next Convert uses the new text, and
		/// because the cache key includes it, new methods are compiled while the old entries stay
		/// in the dictionary.
		/// </summary>
		public string Condition
		{
			get { return m_condition; }
			set { m_condition = value; }
		}

		protected new IMultiValueConverter Converter
		{
			get { return base.Converter; }

			set { base.Converter = value; }
		}

		protected new global::System.Globalization.CultureInfo ConverterCulture
		{
			get { return base.ConverterCulture; }

			set { base.ConverterCulture = value; }
		}

		protected new object ConverterParameter
		{
			get { return base.ConverterParameter; }

			set { base.ConverterParameter = value; }
		}

		/// <summary>
		/// Per-instance cache of compiled conditions, keyed as built in GetConditionMethod.
		/// </summary>
		private Dictionary<string, ConditionMethod> m_conditionMethods;

		private Binding m_list;
		private Binding m_trueValue;
		private Binding m_falseValue;

		private string m_condition;

		public ListAnyValueSelector()
		{
			Converter = this;

			m_conditionMethods = new Dictionary<string, ConditionMethod>();

			BuildBindings();
		}

		public ListAnyValueSelector( Binding list )
		{
			Converter = this;

			// The List setter calls BuildBindings before the cache exists, which works because
			// BuildBindings never touches the cache.
			List = list;

			m_conditionMethods = new Dictionary<string, ConditionMethod>();

			BuildBindings();
		}

		public object Convert( object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			if( !ValidateValues( ref values, targetType, parameter, culture ) )
			{
				return targetType.GetDefaultValue();
			}

			// Positions match BuildBindings: list at 0, true value at 1, false value at 2.
			var list = (IEnumerable) ( values[ 0 ] );
			object trueValue = values[ 1 ];
			object falseValue = values[ 2 ];

			IEnumerator enumerator = list.GetEnumerator();
			if( !enumerator.MoveNext() )
			{
				return falseValue;
			}

			// Each item is tested with a delegate compiled for its own runtime type. Null items are
			// tested once at the end, with the type of the last non-null item.
			bool hasNull = false;
			Type lastType = null;

			do
			{
				object item = enumerator.Current;
				if( item == null )
				{
					hasNull = true;
					continue;
				}

				// Compiled per concrete type, so a list mixing int and string items needs a
				// condition that compiles for both. With s => s.Length > 3 and items "a", null,
				// "abcd": "a" fails, the null is noted, "abcd" passes and the true value returns
				// at once.
				lastType = item.GetType();
				if( GetConditionMethod( lastType, m_condition ).PerformTest( item ) )
				{
					return trueValue;
				}
			}
			while( enumerator.MoveNext() );

			// A list holding only nulls leaves lastType unset, so the lambda is compiled for
			// object.
			if( hasNull && GetConditionMethod( lastType ?? typeof( object ), m_condition ).PerformTest( null ) )
			{
				return trueValue;
			}

			return falseValue;
		}

		public object[] ConvertBack( object value, Type[] targetTypes,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		private void BuildBindings()
		{
			Bindings.Clear();

			Bindings.Add( List );
			Bindings.Add( TrueValue );
			Bindings.Add( FalseValue );
		}

		[SuppressMessage( "Style", "IDE0060:Remove unused parameter", Justification = "Required by the interface" )]
		private bool ValidateValues( ref object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			Type localTargetType = targetType;
			object defaultTargetValue = localTargetType.GetDefaultValue();

			// An unresolved list yields the target type's default; a null or non-enumerable list
			// is asserted against.
			object list = values[ 0 ];
			if( list == DependencyProperty.UnsetValue )
			{
				return false;
			}
			GAssert.IsNotNull( () => list, "List property must not be null." );
			GAssert.IsTrue( () => list.Implements<IEnumerable>(),
				"List property must be bound to an IEnumerable." );

			if( m_trueValue == null || values[ 1 ] == DependencyProperty.UnsetValue )
			{
				values[ 1 ] = defaultTargetValue;
			}

			if( m_falseValue == null || values[ 2 ] == DependencyProperty.UnsetValue )
			{
				values[ 2 ] = defaultTargetValue;
			}

			return true;
		}

		private ConditionMethod GetConditionMethod( Type parameterType, string condition )
		{
			// For String and s => s.Length > 3 the key is System.String::s => s.Length > 3.
			string key = parameterType.FullName + "::" + condition;

			ConditionMethod result = null;
			m_conditionMethods.TryGetValue( key, out result );

			if( result == null )
			{
				result = new ConditionMethod( parameterType, condition );
				m_conditionMethods[ key ] = result;
			}

			return result;
		}
	}
}
