/*
 * Arranges child views in a grid of equal star-sized rows and columns, sized from Rows, Columns
 * and Orientation, where -1 means a count is unset and is derived from the number of children.
 * Changing any of the three properties, or adding or removing a child, calls RebuildGridLayout.
 * That method snapshots the children, clears the definitions and children, resolves the effective
 * orientation and counts, adds star definitions and re-adds each child at its computed cell. The
 * _isRebuildingLayout flag is the shared state that keeps the clear and re-add inside a rebuild
 * from starting nested rebuilds through OnAdded and OnRemoved.
 */
using System;
using EnumsNET;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.Layouts
{
    public class UniformGrid : Grid
    {
        /// <summary>
        /// A new Rows value passes through ValidateRowsPropertyValue and CoerceRowsPropertyValue,
        /// and OnRowsPropertyChanged then rebuilds the layout; the other two properties are wired
        /// the same way.
        /// </summary>
        public static readonly BindableProperty RowsProperty =
            BindableProperty.Create(nameof(Rows), typeof(int), typeof(UniformGrid), UnsetRowsValue, propertyChanged: OnRowsPropertyChanged, validateValue: ValidateRowsPropertyValue, defaultValueCreator: RowsPropertyDefaultValueCreator, propertyChanging:OnRowsPropertyChanging, coerceValue: CoerceRowsPropertyValue);

        public static readonly BindableProperty ColumnsProperty =
            BindableProperty.Create(nameof(Columns), typeof(int), typeof(UniformGrid), UnsetColumnsValue, propertyChanged: OnColumnsPropertyChanged, validateValue: ValidateColumnsPropertyValue, defaultValueCreator: ColumnsPropertyDefaultValueCreator, propertyChanging:OnColumnsPropertyChanging, coerceValue: CoerceColumnsPropertyValue);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(UniformGridOrientation), typeof(UniformGrid), DefaultOrientationValue, propertyChanged: OnOrientationPropertyChanged, validateValue: ValidateOrientationPropertyValue, defaultValueCreator: OrientationPropertyDefaultValueCreator, propertyChanging:OnOrientationPropertyChanging, coerceValue: CoerceOrientationPropertyValue);

        /// <summary>
        /// -1 marks Rows as unset: a Vertical layout then derives its row count from the child
        /// count, and a Horizontal layout uses one row.
        /// </summary>
        private const int UnsetRowsValue = -1;
        private const int DefaultRowsValue = -1;

        public int Rows
        {
            get => (int) GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        /// <summary>
        /// -1 marks Columns as unset: a Horizontal layout then derives its column count from the
        /// child count, and a Vertical layout uses one column.
        /// </summary>
        private const int UnsetColumnsValue = -1;
        private const int DefaultColumnsValue = -1;

        public int Columns
        {
            get => (int) GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        private const UniformGridOrientation DefaultOrientationValue = UniformGridOrientation.Auto;

        /// <summary>
        /// Set for the length of a rebuild so that the OnRemoved and OnAdded calls caused by
        /// clearing and re-adding Children return at once instead of recursing.
        /// </summary>
        private bool _isRebuildingLayout;

        public UniformGridOrientation Orientation
        {
            get => (UniformGridOrientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private static object RowsPropertyDefaultValueCreator(BindableObject bindable)
        {
            return DefaultRowsValue;
        }

        private static void OnRowsPropertyChanging(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnRowsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is UniformGrid grid)
            {
                grid.RebuildGridLayout();
            }
        }

        /// <summary>
        /// The allowed range depends on the Orientation at the moment Rows is set, so the order of
        /// assignments matters: under Horizontal only 1 or more is accepted, so setting Orientation
        /// to Horizontal and then Rows to -1 is rejected. Under Auto or Vertical, -1 or any
        /// positive count is accepted.
        /// </summary>
        private static bool ValidateRowsPropertyValue(BindableObject bindable, object value)
        {
            if (bindable is UniformGrid grid)
            {
                return grid.Orientation switch
                {
                    UniformGridOrientation.Auto => value is int rows && rows >= UnsetRowsValue && rows != 0,
                    UniformGridOrientation.Horizontal => value is int rows && rows >= 1,
                    UniformGridOrientation.Vertical => value is int rows && rows >= UnsetRowsValue && rows != 0,
                    _ => false
                };
            }

            return false;
        }

        /// <summary>
        /// Folds 0 and anything below -1 to the unset value, e.g. -5 gives -1 and 3 stays 3;
        /// non-int values pass through unchanged. The GetEffective methods reuse it on the stored
        /// values.
        /// </summary>
        private static object CoerceRowsPropertyValue(BindableObject bindable, object value)
        {
            return bindable is UniformGrid && value is int rows
                ? rows < UnsetRowsValue || rows == 0 ? DefaultRowsValue
                : rows
                : value;
        }

        private static object ColumnsPropertyDefaultValueCreator(BindableObject bindable)
        {
            return DefaultColumnsValue;
        }

        private static void OnColumnsPropertyChanging(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnColumnsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is UniformGrid grid)
            {
                grid.RebuildGridLayout();
            }
        }

        /// <summary>
        /// Mirrors the Rows rule with the roles swapped: Vertical demands at least one column,
        /// while Auto and Horizontal also accept -1.
        /// </summary>
        private static bool ValidateColumnsPropertyValue(BindableObject bindable, object value)
        {
            if (bindable is UniformGrid grid)
            {
                return grid.Orientation switch
                {
                    UniformGridOrientation.Auto        => value is int columns && columns >= UnsetColumnsValue && columns != 0,
                    UniformGridOrientation.Horizontal  => value is int columns && columns >= UnsetColumnsValue && columns != 0,
                    UniformGridOrientation.Vertical    => value is int columns && columns >= 1,
                    _                                  => false
                };
            }

            return false;
        }

        /// <summary>
        /// Same folding as for Rows: 0 or less than -1 becomes -1.
        /// </summary>
        private static object CoerceColumnsPropertyValue(BindableObject bindable, object value)
        {
            return bindable is UniformGrid && value is int columns
                ? columns < UnsetColumnsValue || columns == 0 ? DefaultColumnsValue
                : columns
                : value;
        }

        private static object OrientationPropertyDefaultValueCreator(BindableObject bindable)
        {
            return DefaultOrientationValue;
        }

        private static void OnOrientationPropertyChanging(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnOrientationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is UniformGrid grid)
            {
                grid.RebuildGridLayout();
            }
        }

        /// <summary>
        /// Accepts only a value that is a declared member of UniformGridOrientation, checked
        /// through EnumsNET, so a cast integer such as an out-of-range number is rejected.
        /// </summary>
        private static bool ValidateOrientationPropertyValue(BindableObject bindable, object value)
        {
            if (bindable is UniformGrid && value is UniformGridOrientation orientation)
            {
                return Enums.IsDefined(orientation);
            }

            return false;
        }

        /// <summary>
        /// An undeclared orientation falls back to Auto.
        /// </summary>
        private static object CoerceOrientationPropertyValue(BindableObject bindable, object value)
        {
            if (bindable is not UniformGrid || value is not UniformGridOrientation orientation)
                return value;
            return Enums.IsDefined(orientation) ? orientation : DefaultOrientationValue;
        }

        /// <summary>
        /// Horizontal (and Auto or any other result) uses the explicit row count, or 1 when it is
        /// unset. Vertical keeps -1 when unset, so RebuildGridLayout can compute the rows from the
        /// child count and the column count.
        /// </summary>
        private int GetEffectiveRows()
        {
            switch (GetEffectiveOrientation())
            {
                case UniformGridOrientation.Auto or UniformGridOrientation.Horizontal:
                default:
                    switch (CoerceRowsPropertyValue(this, Rows))
                    {
                        case int rows:
                            return rows != UnsetRowsValue ? rows : 1;
                        default:
                            return 1;
                    }
                case UniformGridOrientation.Vertical:
                    switch (CoerceRowsPropertyValue(this, Rows))
                    {
                        case int rows:
                            return rows != UnsetRowsValue ? rows : UnsetRowsValue;
                        default:
                            return UnsetRowsValue;
                    }
            }
        }

        /// <summary>
        /// Vertical (and Auto or any other result) uses the explicit column count, or 1 when it is
        /// unset. Horizontal keeps -1 when unset so the columns can be derived from the children
        /// and the rows.
        /// </summary>
        private int GetEffectiveColumns()
        {
            switch (GetEffectiveOrientation())
            {
                case UniformGridOrientation.Auto or UniformGridOrientation.Vertical:
                default:
                    switch (CoerceColumnsPropertyValue(this, Columns))
                    {
                        case int columns:
                            return columns != UnsetColumnsValue ? columns : 1;
                        default:
                            return 1;
                    }
                case UniformGridOrientation.Horizontal:
                    switch (CoerceColumnsPropertyValue(this, Columns))
                    {
                        case int columns:
                            return columns != UnsetColumnsValue ? columns : UnsetColumnsValue;
                        default:
                            return UnsetColumnsValue;
                    }
            }
            
        }

        /// <summary>
        /// Resolves Auto from which counts are set: only Rows set gives Horizontal; neither set,
        /// only Columns set, or both set give Vertical. An explicit Horizontal or Vertical is kept,
        /// so for each declared orientation the result is Horizontal or Vertical.
        /// </summary>
        private UniformGridOrientation GetEffectiveOrientation()
        {
            var __coercedRows = CoerceRowsPropertyValue(this, Rows);
            var __coercedColumns = CoerceColumnsPropertyValue(this, Columns);
            var __coercedOrientation = CoerceOrientationPropertyValue(this, Orientation);

            return __coercedOrientation switch
            {
                UniformGridOrientation.Auto or UniformGridOrientation.Horizontal or UniformGridOrientation.Vertical =>
                    __coercedRows switch
                    {
                        UnsetRowsValue => __coercedColumns switch
                        {
                            UnsetColumnsValue => __coercedOrientation switch
                            {
                                UniformGridOrientation.Auto => UniformGridOrientation.Vertical,
                                UniformGridOrientation.Horizontal => UniformGridOrientation.Horizontal,
                                _ => UniformGridOrientation.Vertical,
                            },
                            _ => __coercedOrientation switch
                            {
                                UniformGridOrientation.Auto => UniformGridOrientation.Vertical,
                                _ => Orientation,
                            },
                        },
                        _ => __coercedColumns switch
                        {
                            UnsetColumnsValue => __coercedOrientation switch
                            {
                                UniformGridOrientation.Auto => UniformGridOrientation.Horizontal,
                                _ => Orientation,
                            },
                            _ => __coercedOrientation switch
                            {
                                UniformGridOrientation.Auto => UniformGridOrientation.Vertical,
                                _ => Orientation,
                            },
                        },
                    },
                _ => UniformGridOrientation.Vertical
            };
        }

        private void RebuildGridLayout()
        {
            // Re-entry comes from the Children.Clear and Children.Add calls below, which reach
            // OnRemoved and OnAdded.
            if (_isRebuildingLayout)
                return;
            _isRebuildingLayout = true;
            // The definition and child changes are made inside one batch that is committed at the
            // end.
            this.BatchBegin();

            // The children are copied first because Children.Clear empties the collection they are
            // re-added from.
            var viewsToMove = new View[Children.Count];
            {
                int i = 0;
                foreach (var view in Children)
                {
                    viewsToMove[i] = view;
                    ++i;
                }
            }

            // All previous rows, columns and cell assignments are discarded, so each rebuild
            // starts from scratch.
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            Children.Clear();

            // The orientation is resolved first because both count methods switch on it.
            var effectiveOrientation = GetEffectiveOrientation();
            var effectiveRows = GetEffectiveRows();
            var effectiveColumns = GetEffectiveColumns();

            // Only a Vertical layout can still have unset rows here, and they become ceil(children
            // / columns) with a minimum of 1. For example, 7 children in 3 columns give 3 rows,
            // and 0 children give 1 row. The divisor is at least 1 because GetEffectiveColumns
            // replaces unset with 1 under Vertical.
            effectiveRows = effectiveRows switch
            {
                UnsetRowsValue => effectiveOrientation switch
                {
                    UniformGridOrientation.Auto       => 1,
                    UniformGridOrientation.Horizontal => 1,
                    UniformGridOrientation.Vertical   => (int) Math.Ceiling((double)viewsToMove.Length / effectiveColumns) is 0 ? 1 : (int) Math.Ceiling((double)viewsToMove.Length / effectiveColumns),
                    _                                 => 1
                },
                _ => effectiveRows
            };
            
            // Rows are already final here, so a Horizontal layout with unset columns gets
            // ceil(children / rows), at least 1. For example, 5 children in 2 rows give 3 columns.
            effectiveColumns = effectiveColumns switch
            {
                UnsetColumnsValue => effectiveOrientation switch
                {
                    UniformGridOrientation.Auto       => 1,
                    UniformGridOrientation.Horizontal => (int) Math.Ceiling((double)viewsToMove.Length / effectiveRows) is 0 ? 1 : (int) Math.Ceiling((double)viewsToMove.Length / effectiveRows),
                    UniformGridOrientation.Vertical   => 1,
                    _                                 => 1
                },
                _ => effectiveColumns
            };

            // Every row and column is one star, so the available space is split equally.
            for (int i = 0; i < effectiveRows; ++i)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), });
            }

            for (int i = 0; i < effectiveColumns; ++i)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), });
            }
            
            switch (effectiveOrientation)
            {
                // Fills column by column: with 2 rows, child 5 goes to row 5 % 2 = 1, column 5 / 2
                // = 2.
                case UniformGridOrientation.Horizontal:
                {
                    for (int i = 0; i < viewsToMove.Length; i++)
                    {
                        var view = viewsToMove[i];
                        Children.Add(view);
                        Grid.SetRow(view, i % effectiveRows);
                        Grid.SetColumn(view, i / effectiveRows);
                    }
                    break;
                }
                // Fills row by row: with 3 columns, child 4 goes to row 4 / 3 = 1, column 4 % 3 =
                // 1.
                case UniformGridOrientation.Vertical:
                {
                    for (int i = 0; i < viewsToMove.Length; i++)
                    {
                        var view = viewsToMove[i];
                        Children.Add(view);
                        Grid.SetRow(view, i / effectiveColumns);
                        Grid.SetColumn(view, i % effectiveColumns);
                    }
                    break;
                }
                // GetEffectiveOrientation resolves Auto to Horizontal or Vertical, so any value
                // arriving here is outside those two and is reported by throwing.
                case UniformGridOrientation.Auto:
                default:
                    throw new ArgumentOutOfRangeException(nameof(effectiveOrientation), effectiveOrientation, string.Empty);
            }
            // The guard is lowered before committing the batch, so adds and removes made after
            // this point rebuild again.
            _isRebuildingLayout = false;
            this.BatchCommit();
        }

        /// <summary>
        /// A child added from outside triggers a full rebuild, which gives every child a new cell
        /// because the positions depend on the child count; inside a rebuild the guard makes this a
        /// no-op.
        /// </summary>
        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            RebuildGridLayout();
        }

        /// <summary>
        /// Removing a child rebuilds as well, so the remaining children close the gap and derived
        /// counts shrink, e.g. 7 children in 3 columns drop from 3 rows to 2 when one is removed.
        /// </summary>
        protected override void OnRemoved(View view)
        {
            base.OnRemoved(view);
            RebuildGridLayout();
        }
    }
}
